/*
 * Describes one searched index: its name, time bounds, calculation time and elapsed milliseconds,
 * all as strings.
 */
namespace Torsalor.Models
{
    public class Index
    {
        public string index_name { get; set; }
        public string begin { get; set; }
        public string end { get; set; }
        public string calculated_at { get; set; }
        public string took_ms { get; set; }
    }
}
