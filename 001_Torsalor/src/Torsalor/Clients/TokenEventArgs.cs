using System;

namespace Torsalor.Clients
{
    /// <summary>
    /// Raised before each request; the handler sets the token the request carries (null for none).
    /// </summary>
    public class TokenEventArgs : EventArgs
    {
        public string Token { get; set; }
    }
}
