using System.Collections.ObjectModel;

namespace Torsalor.Windows.Models
{
    /// <summary>
    /// A model within a <see cref="ServerPopupModel" />. Contains a country category with a list of countries within it.
    /// </summary>
    public sealed class ServerCategoryModel
    {
        /// <summary>
        /// Gets or sets the category name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the list of items the category contains.
        /// </summary>
        public ObservableCollection<ServerCategoryItemModel> Items { get; }

        public ServerCategoryModel()
        {
            // Items is created once and has no setter, so it is never null and bindings keep
            // watching the same collection.
            Items = new ObservableCollection<ServerCategoryItemModel>();
        }
    }
}
