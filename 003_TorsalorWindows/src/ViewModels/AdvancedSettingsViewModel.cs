namespace Torsalor.Windows.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using Torsalor.Net;
    using PeldeTo;
    using Torsalor.Utilities;
    using Torsalor.Windows.Events;
    using Torsalor.Windows.Models;
    using Torsalor.Windows.Mvvm;

    /// <summary>
    ///     The <see cref="AdvancedSettingsViewModel"/>
    /// </summary>
    public class AdvancedSettingsViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        ///     Gets the <see cref="BackCommand"/>
        /// </summary>
        /// <value>
        ///     The <see cref="DelegateCommand"/>
        /// </value>
        public DelegateCommand BackCommand { get; }

        /// <summary>
        ///     Gets the <see cref="SaveCommand"/>
        /// </summary>
        /// <value>
        ///     The <see cref="DelegateCommand"/>
        /// </value>
        public DelegateCommand SaveCommand { get; }

        /// <summary>
        ///     Gets the <see cref="EditWifiNetworksCommand"/>
        /// </summary>
        /// <value>
        ///     The <see cref="DelegateCommand"/>
        /// </value>
        public DelegateCommand EditWifiNetworksCommand { get; }

        /// <summary>
        ///     Gets the <see cref="AddWifiCommand"/>
        /// </summary>
        /// <value>
        ///     The <see cref="DelegateCommand"/>
        /// </value>
        public DelegateCommand AddWifiCommand { get; }

        /// <summary>
        ///     Gets the <see cref="RemoveWifiCommand"/>
        /// </summary>
        /// <value>
        ///     The <see cref="DelegateCommand{String}"/>
        /// </value>
        public DelegateCommand<string> RemoveWifiCommand { get; }

        /// <summary>
        ///     Gets or sets a value indicating whether the autopilot functionality is available
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the autopilot functionality is available
        /// </value>
        public bool AutopilotAvailable
        {
            get => _autopilotAvailable;

            set => SetProperty(ref _autopilotAvailable, value);
        }
        private bool _autopilotAvailable;

        /// <summary>
        ///     Gets or sets a value indicating whether the autopilot functionality is enabled
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the autopilot functionality is enabled
        /// </value>
        public bool Autopilot
        {
            get => _autopilot;

            set => SetProperty(ref _autopilot, value);
        }
        private bool _autopilot;

        /// <summary>
        ///     Gets or sets a value indicating whether the autopilot active during a wired connection is enabled
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the autopilot active during a wired connection is enabled
        /// </value>
        public bool AutopilotTrustCabled
        {
            get => _autopilotTrustCabled;

            set => SetProperty(ref _autopilotTrustCabled, value);
        }
        private bool _autopilotTrustCabled;

        /// <summary>
        ///     Gets or sets a value indicating whether the AutopilotTrustCabled field is available
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the AutopilotTrustCabled field is available
        /// </value>
        public bool AutopilotTrustCabledAvailable
        {
            get => _autopilotTrustCabledAvailable;

            set => SetProperty(ref _autopilotTrustCabledAvailable, value);
        }
        private bool _autopilotTrustCabledAvailable;

        /// <summary>
        ///     Gets or sets a value indicating whether the AutopilotTrustWifi group is available
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the AutopilotTrustWifi group is available
        /// </value>
        public bool AutopilotTrustWifiAvailable
        {
            get => _autopilotTrustWifiAvailable;

            set => SetProperty(ref _autopilotTrustWifiAvailable, value);
        }
        private bool _autopilotTrustWifiAvailable;

        /// <summary>
        ///     Gets or sets a value indicating whether the AutopilotTrustWifiNetworks field is available
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the AutopilotTrustWifiNetworks field is available
        /// </value>
        public bool AutopilotTrustWifiNetworkAvailable
        {
            get => _autopilotTrustWifiNetworkAvailable;

            set => SetProperty(ref _autopilotTrustWifiNetworkAvailable, value);
        }
        private bool _autopilotTrustWifiNetworkAvailable;

        /// <summary>
        ///     Gets or sets the current connected wifi network which is not yet trusted
        /// </summary>
        /// <value>
        ///     String value indicating currentwifi network which is not yet trusted
        /// </value>
        public string CurrentWifiNetwork
        {
            get => _currentWifiNetwork;

            set => SetProperty(ref _currentWifiNetwork, value);
        }
        private string _currentWifiNetwork;

        /// <summary>
        ///     Gets or sets a value indicating whether the device is connected to a wifi network
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the device is connected to a wifi network
        /// </value>
        public bool CurrentWifiNetworkConnected
        {
            get => _currentWifiNetworkConnected;

            set => SetProperty(ref _currentWifiNetworkConnected, value);
        }
        private bool _currentWifiNetworkConnected;

        /// <summary>
        ///    Gets or sets a value indicating whether a cabled connection is available
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether a cabled connection is available
        /// </value>
        public bool CabledAvailable
        {
            get => _cabledAvailable;

            set => SetProperty(ref _cabledAvailable, value);
        }
        private bool _cabledAvailable;

        /// <summary>
        ///    Gets or sets a value indicating whether wifi connections are allowed the autopilot
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether wifi connections are allowed the autopilot
        /// </value>
        public bool WifiAllowed
        {
            get => _wifiAllowed;

            set => SetProperty(ref _wifiAllowed, value);
        }
        private bool _wifiAllowed;

        /// <summary>
        ///    Gets or sets a value indicating whether there is a wifi connections is available
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether there is a wifi connections is available
        /// </value>
        public bool WifiAvailable
        {
            get => _wifiAvailable;

            set => SetProperty(ref _wifiAvailable, value);
        }
        private bool _wifiAvailable;

        /// <summary>
        ///    Gets or sets a value indicating whether there is at least one trusted network
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether there is at least one trusted network
        /// </value>
        public bool HasTrustedWifiNetworks
        {
            get => _hasTrustedWifiNetworks;

            set => SetProperty(ref _hasTrustedWifiNetworks, value);
        }
        private bool _hasTrustedWifiNetworks;

        /// <summary>
        ///    Gets or sets a value indicating whether wifi networks are edited
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether wifi networks are edited
        /// </value>
        public bool WifiEdit
        {
            get => _wifiEdit;

            set => SetProperty(ref _wifiEdit, value);
        }
        private bool _wifiEdit;

        /// <summary>
        ///     Gets a collection of autopilote trusted wifi network names
        /// </summary>
        /// <value>
        ///     An <see cref="ObservableCollection{TrustedNetwork}"/> of autopilote trusted wifi network names
        /// </value>
        public ObservableCollection<TrustedNetwork> AutopilotTrustWifiNetworks { get; }        

        /// <summary>
        ///     Gets or sets a value indicating whether the Protocol field is available
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the Protocol field is available
        /// </value>
        public bool SelectedProtocolAvailable
        {
            get => _selectedProtocolAvailable;

            set => SetProperty(ref _selectedProtocolAvailable, value);
        }
        private bool _selectedProtocolAvailable;

        /// <summary>
        ///     Gets a list of available protocols
        /// </summary>
        /// <value>
        ///     An <see cref="ObservableCollection{String}"/> of available protocols
        /// </value>
        public ObservableCollection<string> Protocols { get; }
        
        /// <summary>
        ///     Gets or sets the selected protocol
        /// </summary>
        /// <value>
        ///     String value of the selected protocol
        /// </value>
        public string SelectedProtocol
        {
            get => _selectedProtocol;

            set => SetProperty(ref _selectedProtocol, value);
        }

        private string _selectedProtocol;

        /// <summary>
        ///     Gets or sets a value indicating whether the Dns leak prevention is available
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the Dns leak prevention is available
        /// </value>
        public bool DnsLeakPreventionAvailable
        {
            get => _dnsLeakPreventionAvailable;

            set => SetProperty(ref _dnsLeakPreventionAvailable, value);
        }
        private bool _dnsLeakPreventionAvailable;

        /// <summary>
        ///     Gets or sets a value indicating whether the Dns leack prevention is enabled
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the Dns leak prevention is enabled
        /// </value>
        public bool DnsLeakPrevention
        {
            get => _dnsLeakPrevention;

            set => SetProperty(ref _dnsLeakPrevention, value);
        }
        private bool _dnsLeakPrevention;        

        /// <summary>
        ///     Gets the <see cref="SettingsSavedEvent"/> instance
        /// </summary>
        /// <value>
        ///     The <see cref="SettingsSavedEvent"/>
        /// </value>
        private SettingsSavedEvent SettingsSavedEvent { get; }

        /// <summary>
        ///     Gets the instance of the <see cref="NavigateEvent"/>
        /// </summary>
        /// <value>
        ///     The <see cref="NavigateEvent"/>
        /// </value>
        private NavigateEvent NavigateEvent { get; }        

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="AdvancedSettingsViewModel" /> class
        /// </summary>
        public AdvancedSettingsViewModel()
        {
            // Every option starts unlocked. OnPolicyUpdate is the only place here that locks them
            // again.
            SelectedProtocolAvailable = true;
            DnsLeakPreventionAvailable = true;
            AutopilotAvailable = true;
            
            // Both collections are get-only, so they are created once here. LoadSettings clears
            // and refills AutopilotTrustWifiNetworks in place, so bindings keep the same instance.
            Protocols = new ObservableCollection<string>();
            AutopilotTrustWifiNetworks = new ObservableCollection<TrustedNetwork>();            
            
            // Initialize protocols
            EnumerableUtilities.ForEachEnum<PeldeToProtocol>(Protocols.Add);

            // While the trusted network list is being edited, Back only leaves edit mode. It
            // navigates to the main view only when edit mode is already off.
            BackCommand = new DelegateCommand(() =>
            {
                if(WifiEdit)
                {
                    WifiEdit = false;
                    return;
                }

                Events.Get<NavigateEvent>().Publish<MainViewModel>();
            });
            SaveCommand = new DelegateCommand(OnSaveCommand);
            EditWifiNetworksCommand = new DelegateCommand(OnEditWifiNetworksCommand);
            AddWifiCommand = new DelegateCommand(OnAddWifiCommand);
            RemoveWifiCommand = new DelegateCommand<string>(OnRemoveWifiCommand);            
            // The handlers subscribed below use the commands and cached events, so those are
            // assigned before subscribing. TrustedNetwork entries built in LoadSettings take
            // RemoveWifiCommand as it is at that moment.
            SettingsSavedEvent = Events.Get<SettingsSavedEvent>();
            NavigateEvent = Events.Get<NavigateEvent>();
            Events.Get<AdvancedSettingsEvent>().Subscribe(OnAdvancedSettings);
            Events.Get<PolicyUpdateEvent>().Subscribe(OnPolicyUpdate);
        }

        #endregion

        #region Overrides

        /// <inheritdoc />
        protected override void OnPropertyChanged(string propertyName)
        {
            // Update the visibility for WifiTrust when the autopilot mode is enabled and the system has a wifi adapter
            if (propertyName == nameof(Autopilot) || propertyName == nameof(WifiAllowed) || propertyName == nameof(WifiAvailable) || propertyName == nameof(CabledAvailable))
            {
                // Setting these raises OnPropertyChanged again, but their names are not in the
                // list above, so this does not recurse. Example: with Autopilot, WifiAvailable and
                // CabledAvailable all true but WifiAllowed false, the cabled option stays
                // available and the wifi group is hidden.
                AutopilotTrustCabledAvailable = Autopilot && CabledAvailable;
                AutopilotTrustWifiAvailable = Autopilot && WifiAvailable && WifiAllowed;
            }
        }

        #endregion

        /// <summary>
        ///     Handles the <see cref="SaveCommand" />
        /// </summary>
        private void OnSaveCommand()
        {
            // Save in edit mode only closes the list editor. Nothing is written until Save is used
            // again outside edit mode.
            if(WifiEdit)
            {
                WifiEdit = false;
                return;
            }            

            // Save autopilot settings
            Settings.Autopilot = Autopilot;
            // Mobile trust is always saved as off, because no property here can turn it on.
            Settings.AutopilotTrustMobile = false;
            Settings.AutopilotTrustCabled = AutopilotTrustCabled;

            // Save trusted wifi networks
            if(Settings.AutopilotTrustWifiNetworks == null)
            {
                // A missing collection is created. An existing one is cleared so that removed
                // networks disappear and the saved order matches the list.
                Settings.AutopilotTrustWifiNetworks = new System.Collections.Specialized.StringCollection();
            }
            else
            {
                Settings.AutopilotTrustWifiNetworks.Clear();
            }
            foreach(var network in AutopilotTrustWifiNetworks)
            {
                Settings.AutopilotTrustWifiNetworks.Add(network.NetworkName);
            }
            
            // Save protocol
            Settings.Protocol = SelectedProtocol;
            
            // Save dns leak prevention
            Settings.DnsLeakPrevention = DnsLeakPrevention;
            
            // Save settings
            Settings.Save();

            // Publish
            SettingsSavedEvent.Publish();
            // Settings.Save runs before SettingsSavedEvent, so subscribers read persisted values.
            // Navigation comes last.
            NavigateEvent.Publish<MainViewModel>();
        }

        /// <summary>
        ///     Handles the <see cref="EditWifiNetworksCommand" />
        /// </summary>
        private void OnEditWifiNetworksCommand()
        {
            // These flags are reset first and set again only when a connected interface is found.
            // With no connected wifi they stay false, even if the trusted list has entries.
            // CurrentWifiNetwork is not reset and may keep an older name.
            AutopilotTrustWifiNetworkAvailable = false;
            CurrentWifiNetworkConnected = false;
            HasTrustedWifiNetworks = false;

            // Get current network
            using(var client = new WlanClient())
            {
                // Only the first connected wireless interface is considered.
                var wlanIface = client.Interfaces.FirstOrDefault(i=> i.InterfaceState == Wlan.WlanInterfaceState.Connected);
                if(wlanIface != null)
                {
                    var dot11Ssid = wlanIface.CurrentConnection.wlanAssociationAttributes.dot11Ssid;
                    // Only the first SsidLength bytes of the SSID buffer are decoded. For example,
                    // a length of 4 reads four bytes and ignores the rest. ASCII decoding turns
                    // any byte above 127 into '?'.
                    var networkName = Encoding.ASCII.GetString(dot11Ssid.Ssid, 0, (int)dot11Ssid.SsidLength);
                    // The current network is offered for adding only when no trusted entry has
                    // exactly the same name. The comparison is ordinal and case-sensitive.
                    AutopilotTrustWifiNetworkAvailable = !AutopilotTrustWifiNetworks.Any(n => n.NetworkName == networkName);
                    HasTrustedWifiNetworks = AutopilotTrustWifiNetworks.Any();
                    CurrentWifiNetwork = networkName;
                    CurrentWifiNetworkConnected = true;

                }
            }

            // Edit mode is entered whether or not a connected network was found.
            WifiEdit = true;
        }

        /// <summary>
        ///     Handles the <see cref="AddWifiCommand" />
        /// </summary>
        private void OnAddWifiCommand()
        {
            // CurrentWifiNetwork can hold a name from an earlier edit, so the connected flag is
            // required as well.
            if (!CurrentWifiNetworkConnected || CurrentWifiNetwork.NullOrEmpty())
            {
                return;
            }

            // Duplicate names are ignored, using the same ordinal comparison as in
            // OnEditWifiNetworksCommand.
            if (AutopilotTrustWifiNetworks.Any(n => n.NetworkName == CurrentWifiNetwork))
            {
                return;
            }

            // Every entry shares the single RemoveWifiCommand. OnRemoveWifiCommand finds the entry
            // by its name.
            AutopilotTrustWifiNetworks.Add(new TrustedNetwork(CurrentWifiNetwork, RemoveWifiCommand));
            AutopilotTrustWifiNetworkAvailable = false;
            HasTrustedWifiNetworks = true;
        }

        /// <summary>
        ///     Handles the <see cref="RemoveWifiCommand" />
        /// </summary>
        /// <param name="obj">The <see cref="string" /></param>
        private void OnRemoveWifiCommand(string obj)
        {
            // Null or empty names are ignored.
            if (obj.NullOrEmpty())
            {
                return;
            }

            // Removing the network the device is on makes it addable again.
            if(obj == CurrentWifiNetwork)
            {
                AutopilotTrustWifiNetworkAvailable = true;
            }

            // Only the first entry with this name is removed. AddWifi prevents duplicates, but
            // LoadSettings copies stored names as they are.
            var network = AutopilotTrustWifiNetworks.FirstOrDefault(n => n.NetworkName == obj);
            if (network != null)
            {
                AutopilotTrustWifiNetworks.Remove(network);
            }

            // Recomputed from the list rather than set to false, since other entries may remain.
            HasTrustedWifiNetworks = AutopilotTrustWifiNetworks.Any();
        }

        /// <summary>
        ///     Handles the <see cref="AdvancedSettingsEvent" />
        /// </summary>
        private void OnAdvancedSettings()
        {
            // Opening the page drops edit mode and reloads stored settings, which discards any
            // unsaved changes from an earlier visit.
            WifiEdit = false;
            LoadSettings();
            // This is set after LoadSettings so that OnPropertyChanged recomputes the trust
            // options from the freshly loaded Autopilot value.
            WifiAvailable = Connections.ConnectionTypeAvailable(ConnectionType.WiFi);

            NavigateEvent.Publish<AdvancedSettingsViewModel>();
        }

        /// <summary>
        ///     Handles the <see cref="PolicyUpdateEvent"/>
        /// </summary>
        /// <param name="policy">The <see cref="Policy"/></param>
        private void OnPolicyUpdate(Policy policy)
        {
            // With ApplyPolicy off, autopilot is always available. With ApplyPolicy on and policy
            // Autopilot true, the option is locked. Only availability changes here; the Autopilot
            // value itself is not touched.
            AutopilotAvailable = !policy.ApplyPolicy || !policy.Autopilot;
            // Wired trust is locked only when the policy applies and fixes a value.
            CabledAvailable = !policy.ApplyPolicy || policy.AutopilotTrustCabled == null;
            // This depends only on whether the policy lists trusted networks, and not on
            // ApplyPolicy.
            WifiAllowed = policy.AutopilotTrustedNetworks == null;
            if (!WifiAllowed)
            {
                // The list editor is closed when the policy takes over trusted networks.
                WifiEdit = false;
            }
            if (policy.AutopilotTrustCabled != null)
            {
                // A policy value for wired trust is copied whenever present, regardless of
                // ApplyPolicy.
                AutopilotTrustCabled = policy.AutopilotTrustCabled.Value;
            }
            // The protocol choice is locked whenever the policy names a protocol.
            SelectedProtocolAvailable = policy.Protocol.NullOrEmpty();
            if (!policy.Protocol.NullOrEmpty())
            {
                // A policy protocol that does not parse becomes the enum's default value, not the
                // raw string.
                SelectedProtocol = policy.Protocol.TryParseEnum<PeldeToProtocol>(false).GetValueOrDefault().ToString();
            }
            
            // DNS leak prevention is locked and its value forced whenever the policy sets it.
            DnsLeakPreventionAvailable = policy.DnsLeakPrevention == null;
            if (policy.DnsLeakPrevention != null)
            {
                DnsLeakPrevention = policy.DnsLeakPrevention.Value;
            }
        }

        /// <summary>
        ///     Loads settings from the application <see cref="Settings" />
        /// </summary>
        private void LoadSettings()
        {
            // Load the model with settings
            Autopilot = Settings.Autopilot;
            AutopilotTrustCabled = Settings.AutopilotTrustCabled;

            // Cleared before refilling so that reopening the page does not duplicate entries. A
            // null stored collection leaves the list empty.
            AutopilotTrustWifiNetworks.Clear();
            if (Settings.AutopilotTrustWifiNetworks != null)
            {
                foreach (var network in Settings.AutopilotTrustWifiNetworks)
                {
                    AutopilotTrustWifiNetworks.Add(new TrustedNetwork(network, RemoveWifiCommand));
                }
            }
            // A stored protocol that does not parse falls back to the enum's default value, so the
            // selection always names a PeldeToProtocol member.
            SelectedProtocol = Settings.Protocol.TryParseEnum<PeldeToProtocol>(false).GetValueOrDefault().ToString();
            DnsLeakPrevention = Settings.DnsLeakPrevention;
        }
        
        /// <summary>
        ///     A trusted wifi network
        /// </summary>
        public class TrustedNetwork
        {           
            /// <summary>
            ///     Initializes a new instance of the <see cref="TrustedNetwork" /> class
            /// </summary>
            public TrustedNetwork(string name, DelegateCommand<string> removeCommand)
            {
                // The name is kept as given; duplicates and emptiness are checked by the view
                // model before adding.
                NetworkName = name;
                RemoveCommand = removeCommand;
            }

            public string NetworkName { get; set; }

            public DelegateCommand<string> RemoveCommand { get; }
        }        
    }
}
