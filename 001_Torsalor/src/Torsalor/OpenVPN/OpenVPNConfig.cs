/*
 * Builds an OpenVPN config file from management directives, a remote line on port 443 and the
 * stored template, replacing the file's contents.
 */
using Torsalor.Utilities;
using System.IO;

namespace Torsalor.OpenVPN
{
    public static class OpenVPNConfig
    {
        public static string OpenVPNConfigurationTemplate { get; set; }
        public static string OpenVPNConfigurationFile { get; set; }

        public static bool WriteConfiguration(string serverAddress)
        {
            if (OpenVPNConfigurationTemplate.NullOrEmpty()) { return false; }

            // Port 52025 matches OpenVPNManagementClient; the hold and query-passwords lines make
            // OpenVPN wait for its hold release and login.
            var data = new[]
            {
                $"management {"127.0.0.1"} {52025}",
                "management-query-passwords",
                "management-hold",
                "remote " + serverAddress + " 443",
                OpenVPNConfigurationTemplate
            };

            File.WriteAllLines(OpenVPNConfigurationFile, data);

            return true;
        }
    }
}
