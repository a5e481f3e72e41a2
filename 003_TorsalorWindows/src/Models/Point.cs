using System;
using System.Globalization;

namespace Torsalor.Windows.Models
{
    /// <summary>
    /// Represents a point on a map.
    /// </summary>
    public class Point
    {
        /// <summary>
        /// The type of location.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The latitude of the point.
        /// </summary>
        public decimal Lat { get; set; }

        /// <summary>
        /// The longitude of the point.
        /// </summary>
        public decimal Lng { get; set; }

        /// <summary>
        /// Converts the value to its string representation.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{1},{0}", Lat, Lng);
    }
}
