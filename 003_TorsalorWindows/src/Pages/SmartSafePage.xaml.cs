namespace Torsalor.Windows.Pages {
    using Torsalor;
    using Torsalor.Windows.ViewModels;

    /// <summary>
    /// Interaction logic for SmartSafePage.xaml
    /// </summary>
    public partial class SmartSafePage : BasePage {

        /// <summary>
        /// Initializes a new instance of the SmartSafePage class.
        /// </summary>
        /// <param name="model">The view model.</param>
        public SmartSafePage(SmartSafeViewModel model = null) : base(model ?? new SmartSafeViewModel()) {
            // Without a model, a new SmartSafeViewModel is created, so the page builds with no
            // arguments.
            this.InitializeComponent();
        }
    }
}
