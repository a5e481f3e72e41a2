namespace Torsalor.Models
{
    /// <summary>
    /// An account in an alarm summary with the bytes protected for it.
    /// </summary>
    public class AlarmAccount
    {
        public long bytes { get; set; }
    }
}
