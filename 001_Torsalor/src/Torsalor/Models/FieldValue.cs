/*
 * Holds per-priority counts in terms, with missing, other and total counts beside them.
 */
namespace Torsalor.Models
{
    public class FieldValue
    {
        public FieldTerms terms { get; set; }
        public int missing { get; set; }
        public int other { get; set; }
        public int total { get; set; }
    }
}
