/*
 * Checks that WriteConfiguration writes the management lines and a remote line for the host on
 * port 443, followed by the template lines. With no template it writes nothing and returns false.
 * The static file path and template are pointed at a temp file and a short text, then restored in
 * finally.
 */
using System.IO;
using Torsalor.OpenVPN;
using Xunit;

namespace Torsalor.Tests
{
    /// <summary>
    /// This shares the OpenVPN collection with the management client tests, so xUnit never runs
    /// them in parallel.
    /// </summary>
    [Collection("OpenVPN")]
    public class OpenVPNConfigTests
    {
        [Fact]
        public void WritesManagementLinesServerAndTemplate()
        {
            var file = Path.GetTempFileName();
            var template = OpenVPNConfig.OpenVPNConfigurationTemplate;
            var path = OpenVPNConfig.OpenVPNConfigurationFile;
            try
            {
                OpenVPNConfig.OpenVPNConfigurationFile = file;
                OpenVPNConfig.OpenVPNConfigurationTemplate = "client\ndev tun";

                Assert.True(OpenVPNConfig.WriteConfiguration("nl1.vpn.test"));
                Assert.Equal(new[] { "management 127.0.0.1 52025", "management-query-passwords", "management-hold", "remote nl1.vpn.test 443", "client", "dev tun" },
                    File.ReadAllLines(file));

                File.Delete(file);
                OpenVPNConfig.OpenVPNConfigurationTemplate = null;

                Assert.False(OpenVPNConfig.WriteConfiguration("nl1.vpn.test"));
                Assert.False(File.Exists(file));
            }
            finally
            {
                OpenVPNConfig.OpenVPNConfigurationTemplate = template;
                OpenVPNConfig.OpenVPNConfigurationFile = path;
                File.Delete(file);
            }
        }
    }
}
