/*
 * Summarises alarms as top entries, per-account entries, a priority breakdown and a string score.
 */
using Newtonsoft.Json;

namespace Torsalor.Models
{
    public class AlarmSummaryResponse
    {
        public AlarmField[] top { get; set; }
        public AlarmAccount[] accounts { get; set; }
        public FieldValue priorities { get; set; }
        public string score { get; set; }
    }
}
