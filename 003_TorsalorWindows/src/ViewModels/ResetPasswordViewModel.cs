/*
 * Runs a password-reset screen. The user enters an email, and the reset command sends it to the
 * Api. On success it shows a dialog and navigates to the login view model, while cancelling
 * navigates there directly. Navigating to this view model clears the email.
 */
using System;
using Torsalor.Clients;
using Torsalor.Utilities;
using Torsalor.Windows.Controls;
using Torsalor.Windows.Events;
using Torsalor.Windows.Mvvm;
using Torsalor.Windows.Properties;

namespace Torsalor.Windows.ViewModels
{
    public class ResetPasswordViewModel : ViewModelBase
    {
        private string _email;
        public DelegateCommand ResetPasswordCommand { get; }
        public DelegateCommand CancelResetPasswordCommand { get; }

        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        private DialogEvent DialogEvent { get; }
        private NavigateEvent NavigateEvent { get; }

        public ResetPasswordViewModel()
        {
            // The command can run only while Email is non-empty, and ObservesProperty re-checks
            // that on each Email change.
            ResetPasswordCommand = new DelegateCommand(OnResetPassword, () => !Email.NullOrEmpty()).ObservesProperty(() => Email);
            CancelResetPasswordCommand = new DelegateCommand(OnCancelResetPassword);
            DialogEvent = Events.Get<DialogEvent>();
            NavigateEvent = Events.Get<NavigateEvent>();
            NavigateEvent.Subscribe(OnNavigate);
        }

        private void OnNavigate(Type obj)
        {
            // Every navigation event arrives here, but only one aimed at this type clears Email,
            // so each revisit starts blank.
            if (obj == GetType())
                Email = string.Empty;
        }

        private async void OnResetPassword()
        {
            var response = await Api.ResetPassword(Email);
            // When Success is false, nothing is shown and the screen stays put.
            if (response.Success)
            {
                DialogEvent.Publish("PELDETO", Resources.Message_ResetPasswordSuccess, null, null);
                NavigateEvent.Publish<LoginViewModel>();
            }
        }

        private void OnCancelResetPassword()
        {
            NavigateEvent.Publish<LoginViewModel>();
        }
    }
}
