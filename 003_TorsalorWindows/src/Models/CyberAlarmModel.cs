/*
 * Builds a flat alarm summary from an AlarmSummaryResponse. FromAlarmsSummaryResponse copies the
 * first account's byte count, one parsed score into all three grades, and the five priority counts
 * that Alarms adds up. Any part missing from the response keeps its default value.
 */
using System.Linq;

using Torsalor.Models;

namespace Torsalor.Windows.Models
{
    public sealed class CyberAlarmModel
    {
        public bool AlarmsActive { get; set; }

        public long BytesProtected { get; set; }

        public int Urgent { get; set; }

        public int High { get; set; }

        public int Moderate { get; set; }

        public int Low { get; set; }

        public int Info { get; set; }

        /// <summary>
        /// The total alarm count of all priorities.
        /// </summary>
        public int Alarms => Urgent + High + Moderate + Low + Info;

        public Grade ProtectedGrade { get; set; }
        public Grade AlarmsGrade { get; set; }
        public Grade CyberAlarmGrade { get; set; }

        public static CyberAlarmModel FromAlarmsSummaryResponse(AlarmSummaryResponse response)
        {
            CyberAlarmModel result = new CyberAlarmModel();

            // A null accounts list, an empty list or a null first entry all give 0 bytes.
            result.BytesProtected = response.accounts?.FirstOrDefault()?.bytes ?? 0;

            // Parsing ignores case; a score that does not parse leaves all three grades at the
            // default Grade value.
            if (System.Enum.TryParse(response.score, true, out Grade grade))
            {
                result.ProtectedGrade = grade;
                result.AlarmsGrade = grade;
                result.CyberAlarmGrade = grade;
            }

            if (response.priorities?.terms is FieldTerms terms)
            {
                result.Urgent = terms.Urgent;
                result.High = terms.High;
                result.Moderate = terms.Moderate;
                result.Low = terms.Low;
                result.Info = terms.Info;
            }

            return result;
        }
    }
}
