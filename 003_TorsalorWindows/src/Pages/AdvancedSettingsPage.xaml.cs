/*
 * Shows advanced settings, bound to the given view model or to a new one when none is passed.
 */
using Torsalor.Windows.ViewModels;

namespace Torsalor.Windows.Pages
{
	/// <summary>
	/// Interaction logic for AdvancedSettingsPage.xaml
	/// </summary>
	public partial class AdvancedSettingsPage : BasePage
	{
		public AdvancedSettingsPage(AdvancedSettingsViewModel model = null) : base(model ?? new AdvancedSettingsViewModel())
		{
			InitializeComponent();
		}
	}
}
