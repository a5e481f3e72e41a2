namespace Torsalor.Models
{
    /// <summary>
    /// Account details; is_b2b and has_alarms arrive as text flags.
    /// </summary>
    public class UserResponse
    {
        public string company_name { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string is_b2b { get; set; }
        public string has_alarms { get; set; }
    }
}
