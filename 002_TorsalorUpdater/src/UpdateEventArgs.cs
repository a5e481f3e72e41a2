using System;

namespace Torsalor.Updater
{
    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(bool success)
        {
            Success = success;
        }

        /// <summary>
        /// True only when the update was downloaded and its installer exited with 0.
        /// </summary>
        public bool Success { get; }
    }
}
