/*
 * Carries one parsed OpenVPNMessage to MessageReceived handlers.
 */
namespace Torsalor.OpenVPN
{
    public sealed class OpenVPNMessageEventArgs
    {
        public OpenVPNMessage Message { get; }

        internal OpenVPNMessageEventArgs(OpenVPNMessage message)
        {
            this.Message = message;
        }
    }
}
