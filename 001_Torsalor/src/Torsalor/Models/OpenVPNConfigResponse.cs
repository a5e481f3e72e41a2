/*
 * Carries a complete OpenVPN configuration as a single string.
 */
namespace Torsalor.Models
{
    public class OpenVPNConfigResponse
    {
        public string openvpn_config { get; set; }
    }
}
