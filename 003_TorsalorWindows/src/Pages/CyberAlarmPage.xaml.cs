/*
 * Draws three status icons (a shield, a bell and a smiley) from geometry resources and colours
 * each one by a grade read from the view model. The constructor subscribes to the model's
 * PropertyChanged event and draws once. UpdateStatus builds a new DrawingImage for each icon every
 * time it runs. GetBrushForGrade maps a grade to a named brush resource and falls back to a fixed
 * grey. While AlarmsActive is false, every icon is painted with the Unknown grade's brush,
 * whatever its own grade is.
 */
namespace Torsalor.Windows.Pages {
    using System.ComponentModel;
    using System.Windows.Media;
    using Torsalor;
    using Torsalor.Windows.Models;
    using Torsalor.Windows.ViewModels;

    /// <summary>
    /// Interaction logic for CyberAlarmPage.xaml
    /// </summary>
    public partial class CyberAlarmPage : BasePage {

        /// <summary>
        /// Initializes a new instance of the CyberAlarmPage class.
        /// </summary>
        /// <param name="model">The view model.</param>
        public CyberAlarmPage(CyberAlarmViewModel model = null) : base(model ?? new CyberAlarmViewModel()) {
            this.InitializeComponent();

            // The images are drawn now and again on each listed property change.
            this.Model.PropertyChanged += this.OnModelPropertyChanged;

            // No change event has fired yet, so this call draws the first images.
            this.UpdateStatus();
        }

        /// <summary>
        /// Handles property changes on the model.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Property names not listed here are ignored. A null or empty name, which by
            // convention means that every property changed, matches no case and so causes no
            // redraw.
            switch (e.PropertyName) {
                case "AlarmsActive":
                case "ProtectedGrade":
                case "AlarmsGrade":
                case "CyberAlarmGrade":
                    this.UpdateStatus();
                    break;
            }
        }

        /// <summary>
        /// Updates the UI to the current status.
        /// </summary>
        private void UpdateStatus() {
            // If the model is not a CyberAlarmViewModel, nothing is drawn.
            var vm = this.Model as CyberAlarmViewModel;
            if (vm != null) {
                // TryFindResource gives null when the key is missing. That icon then keeps
                // whatever image it had before.
                var shieldGeometry = this.TryFindResource("BasicShieldGeometry") as Geometry;
                if (shieldGeometry != null) {
                    var drawing = new GeometryDrawing() {
                        Geometry = shieldGeometry,
                        Brush = vm.AlarmsActive ? this.GetBrushForGrade(vm.ProtectedGrade) : this.GetBrushForGrade(Grade.Unknown),
                    };
                    this.ProtectedImage.Source = new DrawingImage(drawing);
                }

                var bellGeometry = this.TryFindResource("BellGeometry") as Geometry;
                if (bellGeometry != null) {
                    var drawing = new GeometryDrawing() {
                        Geometry = bellGeometry,
                        Brush = vm.AlarmsActive ? this.GetBrushForGrade(vm.AlarmsGrade) : this.GetBrushForGrade(Grade.Unknown),
                    };
                    this.AlarmsImage.Source = new DrawingImage(drawing);
                }

                string geometry;
                // The smiley's shape follows the grade even while alarms are inactive; only the
                // brush turns grey. For example, with AlarmsActive false and CyberAlarmGrade Bad,
                // a sad smiley is drawn in the Unknown brush. OK, Unknown and any other value get
                // the neutral face.
                switch (vm.CyberAlarmGrade) {
                    case Grade.Bad:
                        geometry = "SadSmileyGeometry";
                        break;
                    case Grade.Good:
                        geometry = "HappySmileyGeometry";
                        break;
                    default:
                        geometry = "NeutralSmileyGeometry";
                        break;
                }

                var smileyGeometry = this.TryFindResource(geometry) as Geometry;
                if (smileyGeometry != null) {
                    var drawing = new GeometryDrawing() {
                        Geometry = smileyGeometry,
                        Brush = vm.AlarmsActive ? this.GetBrushForGrade(vm.CyberAlarmGrade) : this.GetBrushForGrade(Grade.Unknown),
                    };
                    this.CyberAlarmImage.Source = new DrawingImage(drawing);
                }
            }
        }

        /// <summary>
        /// Returns the brush for the provided grade.
        /// </summary>
        /// <param name="grade">The grade.</param>
        /// <returns>The brush.</returns>
        private Brush GetBrushForGrade(Grade grade) {
            string resource;
            // Good, OK and Bad each have their own resource key. Unknown and any value not listed
            // use the grey key.
            switch (grade) {
                case Grade.Good :
                    resource = "CheckedGreen";
                    break;
                case Grade.OK:
                    resource = "CheckedYellow";
                    break;
                case Grade.Bad:
                    resource = "CheckedRed";
                    break;
                default :
                    resource = "CheckedGrey";
                    break;
            }

            if(this.TryFindResource(resource) is Brush b) {
                return b;
            }

            // This is used only when the chosen key resolves to no Brush. It is an opaque grey,
            // and a new brush is made on each call.
            return new SolidColorBrush(Color.FromArgb(255, 180, 190, 193));
        }
    }
}
