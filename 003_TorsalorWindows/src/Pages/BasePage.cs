using System.Windows.Controls;
using Torsalor.Windows.ViewModels;

namespace Torsalor.Windows.Pages
{
	/// <summary>
	/// A page shown in the main window; its view model is its DataContext, and MainWindow finds
	/// the page by the type of that model.
	/// </summary>
	public class BasePage : Page
	{
		public ViewModelBase Model => DataContext as ViewModelBase;

		public BasePage(ViewModelBase model)
		{
			DataContext = model;
		}
	}
}
