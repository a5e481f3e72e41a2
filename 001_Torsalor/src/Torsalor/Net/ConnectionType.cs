/*
 * Names the kinds of network link, with Unknown as a separate member.
 */
namespace Torsalor.Net
{
    public enum ConnectionType
    {
        Ethernet,
        WiFi,
        Data,
        Unknown
    }
}
