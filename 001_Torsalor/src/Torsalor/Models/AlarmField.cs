namespace Torsalor.Models
{
    /// <summary>
    /// One of the top fields of an alarm summary.
    /// </summary>
    public class AlarmField
    {
    }
}
