/*
 * Holds a from/to pair as plain strings.
 */
namespace Torsalor.Models
{
    public class TimeRange
    {
        public string from { get; set; }
        public string to { get; set; }
    }
}
