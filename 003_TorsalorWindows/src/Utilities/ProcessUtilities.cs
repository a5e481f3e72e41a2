using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Torsalor.Windows.Utilities
{
    internal static class ProcessUtilities
    {
        /// <summary>
        /// Starts the program elevated, in its own folder, so relative paths in its arguments stay
        /// there. Returns false when the user refuses the elevation prompt.
        /// </summary>
        public static bool RunAsAdministrator(string path, string args)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path, args) { Verb = "runas", UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(path) });
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }
    }
}
