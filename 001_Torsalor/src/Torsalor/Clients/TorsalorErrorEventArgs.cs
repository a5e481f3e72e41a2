using System;
using System.Collections.Generic;

namespace Torsalor.Clients
{
    /// <summary>
    /// An error reply of the API: its code, message and additional messages.
    /// </summary>
    public class TorsalorErrorEventArgs : EventArgs
    {
        public string ErrorCode { get; }
        public string ErrorMessage { get; }
        public IEnumerable<string> Errors { get; }

        public TorsalorErrorEventArgs(string errorCode, string errorMessage, IEnumerable<string> errors)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            Errors = errors;
        }
    }
}
