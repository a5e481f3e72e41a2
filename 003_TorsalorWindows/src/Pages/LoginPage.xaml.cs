/*
 * Code-behind for the login page that mirrors the password between the PasswordBox and the
 * LoginViewModel, logs in on Enter and reveals the password while the show button is held. The
 * _changesHandled flag is raised around writes that start on the page, so OnModelPropertyChanged
 * ignores the change notifications those writes cause instead of pushing the same value back into
 * the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Torsalor.Windows.ViewModels;
using Torsalor.Utilities;
using System.ComponentModel;

namespace Torsalor.Windows.Pages
{
	/// <summary>
	/// Interaction logic for LoginPage.xaml
	/// </summary>
	public partial class LoginPage : BasePage
	{
		/// <summary>
		/// True only while this page is itself writing to the model.
		/// </summary>
		private bool _changesHandled;

		public LoginPage(LoginViewModel model = null) : base(model ?? new LoginViewModel())
		{
			InitializeComponent();

			Model.PropertyChanged += OnModelPropertyChanged;
		}

		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			var model = Model as LoginViewModel;

			if(model != null)
			{
				var passwordBox = sender as PasswordBox;

				if(passwordBox != null)
				{
					_changesHandled = true;

					// The model gets the SecureString, not plain text.
					model.Password = passwordBox.SecurePassword;

					_changesHandled = false;
				}
			}
		}

		private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(_changesHandled)
				return;

			var model = Model as LoginViewModel;

			// Only a Password change coming from the model is copied into the box, after being
			// decrypted and handed to the callback as plain text.
			if(model != null && e.PropertyName == nameof(LoginViewModel.Password))
				model.Password.DecryptSecureString(pwd => TorsalorPasswordBox.Password = pwd);
		}

		private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			var model = Model as LoginViewModel;

			// The command must report it can run before Enter triggers it.
			if(model != null && model.LoginCommand.CanExecute() && e.Key == Key.Return)
				model.LoginCommand.Execute();
		}

		private void OnShowPasswordDown(object sender, MouseButtonEventArgs e)
		{
			var baseModel = Model;
			var model = baseModel as LoginViewModel;

			if(model != null)
			{
				// Suppresses echoes of model changes raised while the plain text is written.
				_changesHandled = true;

				model.Password.DecryptSecureString(p => model.VisiblePassword = p);

				_changesHandled = false;
			}
		}

		private void OnShowPasswordUp(object sender, MouseButtonEventArgs e)
		{
			// Do not lose the TorsalorPasswordBox focus when the password is shown
			FocusManager.SetFocusedElement(
				FocusManager.GetFocusScope(TorsalorPasswordBox), TorsalorPasswordBox);

			var model = Model as LoginViewModel;

			// Releasing the button clears the plain text again.
			if(model != null)
				model.VisiblePassword = string.Empty;
		}
	}
}
