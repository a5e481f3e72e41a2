namespace Torsalor.Windows.Pages {
    using Torsalor;
    using Torsalor.Windows.ViewModels;

    /// <summary>
    /// Interaction logic for TrustWifiPage.xaml
    /// </summary>
    public partial class TrustWifiPage : BasePage {

        /// <summary>
        /// Initializes a new instance of the TrustWifiPage class.
        /// </summary>
        /// <param name="model">The view model.</param>
        public TrustWifiPage(TrustWifiViewModel model = null) : base(model ?? new TrustWifiViewModel()) {
            // Without a model, a new TrustWifiViewModel is created, so the page builds with no
            // arguments.
            this.InitializeComponent();
        }
    }
}
