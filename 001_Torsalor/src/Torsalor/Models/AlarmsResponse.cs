/*
 * Carries one alarm search result, from the query text through the indices searched to the matched
 * items and time bounds.
 */
using System;

namespace Torsalor.Models
{
    public class AlarmsResponse
    {
        public string query { get; set; }
        public string built_query { get; set; }
        public Index[] used_indices { get; set; }
        /// <summary>
        /// Items are typed object, so Newtonsoft accepts any JSON shape for them.
        /// </summary>
        public object[] messages { get; set; }
        public object[] fields { get; set; }
        public decimal time { get; set; }
        public int total_results { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        public object decoration_stats { get; set; }
    }
}
