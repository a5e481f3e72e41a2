/*
 * Reports data allowance. Every figure, including the two flags, is held as decimal and the
 * expiration date as a string.
 */
namespace Torsalor.Models
{
    public class BandwidthResponse
    {
        public decimal is_unlimited { get; set; }
        public decimal bytes_total { get; set; }
        public decimal bytes_left { get; set; }
        public decimal bytes_used { get; set; }
        public decimal has_radius_account { get; set; }
        public string radius_expiration_date { get; set; }
    }
}
