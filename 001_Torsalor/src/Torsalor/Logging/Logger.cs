/*
 * Formats one line per call from the local time, an optional bracketed category and the message.
 * Under one lock it prints the line to the console and appends it to a file named for the current
 * local day, so lines written from several threads do not interleave. When both outputs are off,
 * Write returns before building anything.
 */
using System;
using System.Globalization;
using System.IO;

namespace Torsalor.Logging
{
    /// <summary>
    /// Writes timestamped lines to a daily file in LogDirectory while Enabled, and to the console
    /// while ConsoleEnabled.
    /// </summary>
    public sealed class Logger
    {
        private readonly object _lock = new object();

        public static Logger DefaultInstance { get; } = new Logger();

        public bool Enabled { get; set; }
        public bool ConsoleEnabled { get; set; }
        public string LogDirectory { get; set; } = Path.GetTempPath();

        public void Write(object value)
        {
            this.Write(value?.ToString());
        }

        public void Write(string message, string category = null)
        {
            if (!this.Enabled && !this.ConsoleEnabled) { return; }

            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                + (category == null ? " " : " [" + category + "] ") + message;

            lock (this._lock)
            {
                if (this.ConsoleEnabled) { Console.WriteLine(line); }

                if (this.Enabled)
                {
                    try
                    {
                        Directory.CreateDirectory(this.LogDirectory);
                        // The directory is created on every write, so a deleted log folder is
                        // recreated. I/O and access failures are dropped, so logging does not
                        // throw for them. Near midnight the file's day can differ from the line's
                        // timestamp, which was taken before the lock.
                        File.AppendAllText(Path.Combine(this.LogDirectory, $"log-{DateTime.Now:yyyyMMdd}.txt"), line + Environment.NewLine);
                    }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
            }
        }
    }
}
