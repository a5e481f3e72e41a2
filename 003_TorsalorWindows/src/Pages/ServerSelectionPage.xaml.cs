namespace Torsalor.Windows.Pages {
    using System.Windows;
    using System.Windows.Controls;
    using Torsalor;
    using Torsalor.Windows.ViewModels;

    /// <summary>
    /// Interaction logic for ServerSelectionPage.xaml
    /// </summary>
    public partial class ServerSelectionPage : BasePage {

        /// <summary>
        /// Initializes a new instance of the ServerSelectionPage class.
        /// </summary>
        /// <param name="model">The view model.</param>
        public ServerSelectionPage(ServerSelectionViewModel model = null) : base(model ?? new ServerSelectionViewModel()) {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles clicks on items' context buttons.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The arguments.</param>
        private void ContextButtonClick(object sender, RoutedEventArgs e) {
            // Open the submenu
            var button = sender as Button;
            if (button?.ContextMenu == null) {
                return;
            }

            // A context menu is not part of the button's visual tree, so it does not inherit the
            // item's data context. Copy it so the menu's bindings act on this item.
            button.ContextMenu.DataContext = button.DataContext;
            // Opened through IsOpen, the menu gets no PlacementTarget of its own, and its bindings read the button's Tag through it.
            button.ContextMenu.PlacementTarget = button;
            // A second click on the same button closes the open menu.
            button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;
        }
    }
}
