/*
 * Carries an IP address string and a location of type Point.
 */
namespace Torsalor.Models
{
    public class IPResponse
    {
        public string ip { get; set; }
        public Point location { get; set; }
    }
}
