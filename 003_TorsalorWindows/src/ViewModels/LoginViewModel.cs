/*
 * Drives the login page. LoginCommand sends e-mail and password to the API. MicrosoftLoginCommand
 * first gets an id token from an interactive Microsoft sign-in and sends that. Both paths end in
 * SignIn. On success the returned token is kept in the credential store and LoggedInEvent is
 * published. On failure the login page is shown again with a dialog carrying the API's message or
 * an offline warning.
 */
using System.Security;
using System.Threading.Tasks;
using Torsalor.Clients;
using Torsalor.Models;
using Torsalor.Utilities;
using Torsalor.Windows.Events;
using Torsalor.Windows.Mvvm;
using Torsalor.Windows.Properties;
using Torsalor.Windows.Utilities;

namespace Torsalor.Windows.ViewModels
{
    /// <summary>
    /// Sign-in with e-mail and password, or with a Microsoft account when the app was started with
    /// /business.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private string _email;
        private SecureString _password = new SecureString();
        private string _visiblePassword;

        public DelegateCommand LoginCommand { get; }
        public DelegateCommand MicrosoftLoginCommand { get; }
        public DelegateCommand ForgotPasswordCommand { get; }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }
        public SecureString Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }
        public string VisiblePassword
        {
            get => _visiblePassword;
            set => SetProperty(ref _visiblePassword, value);
        }

        /// <summary>
        /// True when Microsoft sign-in is offered instead of e-mail and password.
        /// </summary>
        public bool BusinessLogin => Settings.BusinessLogin;

        private DialogEvent DialogEvent { get; }
        private NavigateEvent NavigateEvent { get; }

        public LoginViewModel()
        {
            DialogEvent = Events.Get<DialogEvent>();
            NavigateEvent = Events.Get<NavigateEvent>();

            // Enabled only with a non-empty e-mail and at least one password character.
            // ObservesProperty raises CanExecuteChanged whenever Email or Password is set, so the
            // button's state follows those assignments.
            LoginCommand = new DelegateCommand(OnLogin, () => !Email.NullOrEmpty() && Password?.Length > 0)
                .ObservesProperty(() => Email)
                .ObservesProperty(() => Password);
            MicrosoftLoginCommand = new DelegateCommand(OnMicrosoftLogin);
            ForgotPasswordCommand = new DelegateCommand(() => NavigateEvent.Publish<ResetPasswordViewModel>());
        }

        /// <summary>
        /// async void so it fits the command's Action; the loading page is published before the
        /// request starts.
        /// </summary>
        private async void OnLogin()
        {
            Events.Get<LoadingEvent>().Publish(Resources.Message_LoggingIn);
            await SignIn(Api.AuthEmail(Email, Password));
        }

        private async void OnMicrosoftLogin()
        {
            var result = await MicrosoftAuthorizationManager.Authenticate();
            // A cancelled or refused Microsoft sign-in leaves the user on this page.
            if (result == null)
                return;

            Events.Get<LoadingEvent>().Publish(Resources.Message_LoggingIn);
            await SignIn(Api.AuthMicrosoft(result.IdToken));
        }

        private async Task SignIn(Task<ClientResponse<LoginResponse, ErrorResponse>> request)
        {
            var response = await request;
            if (response.Success)
            {
                // Keeps the API token, not the password. Password is then replaced by an empty
                // SecureString so the typed characters leave the view model.
                new CredentialManager("PeldeTo").SaveCredentials("Token", response.Result.token);
                Password = new SecureString();
                Events.Get<LoggedInEvent>().Publish();
                return;
            }

            Log.Write($"Login failed: {response.Error}");
            // Leaves the loading page by going back to this login page before the message is
            // shown.
            NavigateEvent.Publish<LoginViewModel>();
            // A refused sign-in shows the API's message; no reply at all means offline.
            DialogEvent.Publish("PELDETO", response.HasError ? response.Error.message : Resources.Message_OfflineWarning, null, null);
        }
    }
}
