using System.Runtime.InteropServices;

namespace Torsalor.Windows.Utilities
{
    /// <summary>
    /// Joins the console of the process that started the app, so console logging shows there.
    /// </summary>
    internal static class ConsoleManager
    {
        private const int AttachParentProcess = -1;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        public static bool Attach()
        {
            return AttachConsole(AttachParentProcess);
        }
    }
}
