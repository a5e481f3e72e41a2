using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace Torsalor.Updater
{
    /// <summary>
    /// Downloads an installer, waits until the app has exited, then runs the installer. Uses no
    /// WPF: the window follows it through its events.
    /// </summary>
    public class UpdateManager
    {
        public string ExecutableName { get; set; }
        /// <summary>
        /// Where the installer is saved; a temporary file when not set.
        /// </summary>
        public string LocalUpdateFileName { get; set; }

        public string Operation { get; private set; }
        /// <summary>
        /// Progress of the current step out of <see cref="TotalOperationCount"/>; null when unknown.
        /// </summary>
        public int? OperationCount { get; private set; }
        public int TotalOperationCount { get; private set; } = 1;

        public event EventHandler OperationChanged;
        public event EventHandler ProgressChanged;
        public event EventHandler<UpdateEventArgs> UpdateCompleted;

        public void Update(string url)
        {
            var success = false;
            try
            {
                var fileName = Path.GetFullPath(string.IsNullOrEmpty(LocalUpdateFileName) ? Path.GetTempFileName() : LocalUpdateFileName);
                success = Download(url, fileName) && WaitForExecutable() && Install(fileName);
            }
            catch (Exception)
            {
                success = false;
            }
            UpdateCompleted?.Invoke(this, new UpdateEventArgs(success));
        }

        private bool Download(string url, string fileName)
        {
            SetOperation("Downloading update...");
            var request = WebRequest.Create(url);
            using (var response = request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(fileName))
            {
                var length = response.ContentLength;
                var buffer = new byte[81920];
                long received = 0;
                int read;
                if (length >= 0)
                { SetProgress(0, (int)Math.Max(length, 1)); }
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    received += read;
                    if (length >= 0)
                    { SetProgress((int)received, TotalOperationCount); }
                }
                // A connection closed early leaves the installer incomplete.
                return length < 0 || received == length;
            }
        }

        private bool WaitForExecutable()
        {
            SetOperation($"Waiting for {ExecutableName} to close...");
            while (!string.IsNullOrEmpty(ExecutableName))
            {
                var processes = Process.GetProcessesByName(ExecutableName);
                foreach (var process in processes)
                { process.Dispose(); }
                if (processes.Length == 0)
                { break; }
                Thread.Sleep(500);
            }
            return true;
        }

        private bool Install(string fileName)
        {
            SetOperation("Installing update...");
            // Not through the shell: the installer is saved under a name such as Update.tmp.
            using (var process = Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }

        private void SetOperation(string operation)
        {
            Operation = operation;
            OperationChanged?.Invoke(this, EventArgs.Empty);
            // A new step starts with its progress unknown.
            SetProgress(null, 1);
        }

        private void SetProgress(int? count, int total)
        {
            OperationCount = count;
            TotalOperationCount = total;
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
