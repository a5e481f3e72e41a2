/*
 * Maps the numeric JSON keys "1" to "5" onto five named priority counts, from Urgent down to Info.
 */
using Newtonsoft.Json;

namespace Torsalor.Models
{
    public sealed class FieldTerms
    {
        /// <summary>
        /// For example {"1":3,"5":0} sets Urgent to 3 and Info to 0, and absent keys leave 0.
        /// </summary>
        [JsonProperty(PropertyName = "1")]
        public int Urgent { get; set; }
        [JsonProperty(PropertyName = "2")]
        public int High { get; set; }
        [JsonProperty(PropertyName = "3")]
        public int Moderate { get; set; }
        [JsonProperty(PropertyName = "4")]
        public int Low { get; set; }
        [JsonProperty(PropertyName = "5")]
        public int Info { get; set; }
    }
}
