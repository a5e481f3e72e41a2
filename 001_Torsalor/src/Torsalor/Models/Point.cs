namespace Torsalor.Models
{
    /// <summary>
    /// A location; coordinates are longitude first, then latitude.
    /// </summary>
    public class Point
    {
        public string type { get; set; }
        public decimal[] coordinates { get; set; }
    }
}
