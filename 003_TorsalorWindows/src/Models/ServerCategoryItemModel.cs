using System.Collections.Generic;
using System.Linq;

namespace Torsalor.Windows.Models
{
    /// <summary>
    /// An item within a <see cref="ServerCategoryModel" />. Contain a single country with multiple servers within it.
    /// </summary>
    public sealed class ServerCategoryItemModel
    {
        public bool IsFavourite { get; set; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets the category name.
        /// </summary>
        public string Name { get; set; }

        public string Country { get; set; }

        public IEnumerable<string> Tags { get; set; }

        /// <summary>
        /// A null or empty tag sequence gives false. The sequence is enumerated again on every
        /// read.
        /// </summary>
        public bool HasTags => Tags != null && Tags.Any();

        /// <summary>
        /// Tags ["a","b"] give "a,b". Null tags give null, but an empty sequence gives an empty
        /// string.
        /// </summary>
        public string VisibleTags => Tags != null ? string.Join(",", Tags) : null;

        /// <summary>
        /// Gets the list of servers for the country.
        /// </summary>
        public IEnumerable<ServerModel> Servers { get; set; }
    }
}
