/*
 * Carries an affiliate count and start, expiration and creation dates as strings.
 */
namespace Torsalor.Models
{
    public class Reward
    {
        public int amount_of_affiliates { get; set; }
        public string start_date { get; set; }
        public string expiration_date { get; set; }
        public string creation_date { get; set; }
    }
}
