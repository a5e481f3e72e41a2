/*
 * Code-behind for the main page that draws three status images (shield, bell, smiley) from the
 * grades held by MainViewModel. UpdateStatus rebuilds all three at construction and whenever the
 * alert flag or one of the three grades changes. While SelectedServerAlert is true, every image is
 * painted with the Unknown (grey) brush, whatever the grades are. It also toggles a button's
 * context menu on click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Torsalor.Windows.ViewModels;
using Torsalor.Windows.Models;
using System.ComponentModel;

namespace Torsalor.Windows.Pages
{
	/// <summary>
	/// Interaction logic for MainPage.xaml
	/// </summary>
	public partial class MainPage : BasePage
	{
		public MainWindow MainWindow { get; set; }
		public MainPage(MainViewModel model = null) : base(model ?? new MainViewModel())
		{
			InitializeComponent();

			Model.PropertyChanged += OnModelPropertyChanged;

			UpdateStatus();
		}

		private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
			{
				case nameof(MainViewModel.SelectedServerAlert):
				case nameof(MainViewModel.ProtectedGrade):
				case nameof(MainViewModel.AlarmsGrade):
				case nameof(MainViewModel.CyberAlarmGrade):
					UpdateStatus();
					break;
			}
		}

		private void ContextButtonClick(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;

			if(button?.ContextMenu == null)
				return;

			// A ContextMenu sits outside the button's visual tree and does not inherit its
			// DataContext, so it is copied here for the menu's bindings to work.
			button.ContextMenu.DataContext = button.DataContext;
			// Each click flips the menu between open and closed.
			button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;
		}

		/// <summary>
		/// Re-apply image resources
		/// </summary>
		private void UpdateStatus()
		{
			var model = Model as MainViewModel;

			if(model == null)
				return;

			// If the geometry resource is not found, that image keeps its previous source.
			if(TryFindResource("BasicShieldGeometry") is Geometry shieldGeometry)
			{
				var gd = new GeometryDrawing
				{
					Geometry = shieldGeometry,
					Brush = model.SelectedServerAlert ? GetBrushForGrade(Grade.Unknown) : GetBrushForGrade(model.ProtectedGrade)
				};

				ProtectedImage.Source = new DrawingImage(gd);
			}

			if(TryFindResource("BellGeometry") is Geometry bellGeometry)
			{
				var gd = new GeometryDrawing
				{
					Geometry = bellGeometry,
					Brush = model.SelectedServerAlert ? GetBrushForGrade(Grade.Unknown) : GetBrushForGrade(model.AlarmsGrade)
				};

				AlarmsImage.Source = new DrawingImage(gd);
			}

			// Bad picks the sad face, Good the happy one, and OK or Unknown the neutral one.
			if(TryFindResource(model.CyberAlarmGrade == Grade.Bad ? "SadSmileyGeometry" : model.CyberAlarmGrade == Grade.Good ? "HappySmileyGeometry" : "NeutralSmileyGeometry") is Geometry smileyGeometry)
			{
				var gd = new GeometryDrawing
				{
					Geometry = smileyGeometry,
					Brush = model.SelectedServerAlert ? GetBrushForGrade(Grade.Unknown) : GetBrushForGrade(model.CyberAlarmGrade)
				};

				CyberAlarmImage.Source = new DrawingImage(gd);
			}
		}

		private Brush GetBrushForGrade(Grade grade)
		{
			// Grey is used for Unknown and for any grade not matched below.
			var key = "CheckedGrey";

			switch(grade)
			{
				case Grade.Good:
					key = "CheckedGreen";
					break;
				case Grade.OK:
					key = "CheckedYellow";
					break;
				case Grade.Bad:
					key = "CheckedRed";
					break;
			}

			// If the brush resource is missing, a fixed opaque colour is returned so the drawing
			// always has a brush.
			return TryFindResource(key) as Brush ??
						 new SolidColorBrush(Color.FromArgb(255, 180, 190, 193));
		}
	}
}
