/*
 * Screen for turning SmartSafe, stored as Settings.Autopilot, on or off. Its texts are refreshed
 * each time a navigation to this type is published, reading the current setting then. Offline and
 * online events only flip Offline, which takes effect at the next such navigation. Toggling flips
 * and saves the setting, announces the save and returns to the main view.
 */
using System;
using Torsalor.Windows.Events;
using Torsalor.Windows.Mvvm;
using Torsalor.Windows.Models;

namespace Torsalor.Windows.ViewModels
{
    public sealed class SmartSafeViewModel : ViewModelBase
    {
        private string _smartSafeHeader;
        private string _smartSafeMessage;
        private string _toggleButtonLabel;
        private bool _smartSafeEnabled;
        private bool _smartSafeDisabled;
        private bool _offline;

        public DelegateCommand ToggleCommand { get; set; }
        public DelegateCommand BackCommand { get; }

        public string SmartSafeHeader
        {
            get => _smartSafeHeader;
            set => SetProperty(ref _smartSafeHeader, value);
        }
        public string SmartSafeMessage
        {
            get => _smartSafeMessage;
            set => SetProperty(ref _smartSafeMessage, value);
        }
        public string ToggleButtonLabel
        {
            get => _toggleButtonLabel;
            set => SetProperty(ref _toggleButtonLabel, value);
        }
        public bool SmartSafeEnabled
        {
            get => _smartSafeEnabled;
            set
            {
                SetProperty(ref _smartSafeEnabled, value);
                // SmartSafeDisabled has no setter. It is kept as the inverse here and reported
                // under its own name so the view sees both change.
                SetProperty(ref _smartSafeDisabled, !value, nameof(SmartSafeDisabled));
            }
        }
        public bool SmartSafeDisabled => _smartSafeDisabled;
        public bool Offline
        {
            get => _offline;
            set => SetProperty(ref _offline, value);
        }

        private SettingsSavedEvent SettingsSavedEvent { get; }
        private NavigateEvent NavigateEvent { get; }

        public SmartSafeViewModel()
        {
            SettingsSavedEvent = Events.Get<SettingsSavedEvent>();
            NavigateEvent = Events.Get<NavigateEvent>();

            ToggleCommand = new DelegateCommand(OnToggleSmartSafe);
            BackCommand = new DelegateCommand(() => { NavigateEvent.Publish<MainViewModel>(); });

            Events.Get<OfflineEvent>().Subscribe(o => { Offline = true; });
            Events.Get<OnlineEvent>().Subscribe(() => { Offline = false; });

            NavigateEvent.Subscribe(OnNavigate);
        }
        private void OnNavigate(Type obj)
        {
            // Navigations to any other view model type are ignored.
            if (obj == GetType())
            {
                bool smartSafeEnabled = Settings.Autopilot;
                SmartSafeEnabled = smartSafeEnabled;
                if (Offline)
                {
                    // Being offline replaces only the header. The message and button label still
                    // follow the setting.
                    SmartSafeHeader = this["Message_AreYouOnline"];
                }
                else
                {
                    SmartSafeHeader = smartSafeEnabled ? this["Label_DisableSmartSafe"] : this["Label_EnableSmartSafe"];
                }
                SmartSafeMessage = smartSafeEnabled ? this["Message_DisableSmartSafe"] : this["Message_EnableSmartSafe"];
                ToggleButtonLabel = smartSafeEnabled ? this["Button_Disable"] : this["Button_Enable"];
            }
        }
        private void OnToggleSmartSafe()
        {
            // Saved before SettingsSavedEvent is published, so its subscribers find the new value
            // already persisted.
            Settings.Autopilot = !Settings.Autopilot;
            Settings.Save();
            SettingsSavedEvent.Publish();
            NavigateEvent.Publish<MainViewModel>();
        }
    }
}
