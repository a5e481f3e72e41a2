/*
 * Describes a subscription plan. Its flags are ints rather than bools, its bandwidth is decimal
 * and its dates are strings.
 */
namespace Torsalor.Models
{
    public class PlanResponse
    {
        public string name { get; set; }
        public decimal bandwidth { get; set; }
        public int is_unlimited { get; set; }
        public int is_trial { get; set; }
        public int is_annual { get; set; }
        public string status { get; set; }
        public string registration_date { get; set; }
        public string next_due_date { get; set; }
    }
}
