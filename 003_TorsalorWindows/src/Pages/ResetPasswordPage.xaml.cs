/*
 * Password-reset page, bound to the given view model, or a new one when none is passed.
 */
using Torsalor.Windows.ViewModels;

namespace Torsalor.Windows.Pages
{
	/// <summary>
	/// Interaction logic for ResetPasswordPage.xaml
	/// </summary>
	public partial class ResetPasswordPage : BasePage
	{
		public ResetPasswordPage(ResetPasswordViewModel model = null) : base(model ?? new ResetPasswordViewModel())
		{
			InitializeComponent();
		}
	}
}
