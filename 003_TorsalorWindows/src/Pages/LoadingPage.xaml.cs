using Torsalor.Windows.ViewModels;

namespace Torsalor.Windows.Pages
{
	/// <summary>
	/// Interaction logic for LoadingPage.xaml
	/// </summary>
	public partial class LoadingPage : BasePage
	{
		public LoadingPage(LoadingViewModel model = null) : base(model ?? new LoadingViewModel())
		{
			InitializeComponent();
		}
	}
}
