using Torsalor.Windows.ViewModels;

namespace Torsalor.Windows.Pages
{
	/// <summary>
	/// Interaction logic for SettingsPage.xaml
	/// </summary>
	public partial class SettingsPage : BasePage
	{
		public SettingsPage(SettingsViewModel model = null) : base(model ?? new SettingsViewModel())
		{
			InitializeComponent();
		}
	}
}
