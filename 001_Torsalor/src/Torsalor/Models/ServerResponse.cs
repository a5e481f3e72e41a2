/*
 * One server entry as deserialized from the servers and servers/best replies; the property names
 * match the JSON fields exactly.
 */
namespace Torsalor.Models
{
    /// <summary>
    /// One VPN server; the is_* flags are 1 when set.
    /// </summary>
    public class ServerResponse
    {
        public string country_name { get; set; }
        public string country_code { get; set; }
        public string short_name { get; set; }
        public string city { get; set; }
        public string ip { get; set; }
        public Point location { get; set; }
        public decimal distance { get; set; }
        public int is_p2p { get; set; }
        public int is_b2b { get; set; }
        public int is_streaming { get; set; }
        /// <summary>
        /// Nullable, unlike the other flags, so a reply without this field leaves it null rather
        /// than 0.
        /// </summary>
        public int? is_alarms { get; set; }
        public int load_percentage { get; set; }
    }
}
