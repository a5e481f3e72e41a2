/*
 * Lets the user mark the currently connected Wi-Fi network as trusted or not, using the name list
 * in Settings.AutopilotTrustWifiNetworks. A TrustWifiEvent triggers OnLoadWifi, which finds the
 * connected wireless interface, reads its network name, sets the texts according to whether that
 * name is listed, and only then navigates here. The toggle command adds or removes the shown name,
 * saves, returns to the main view and announces the save.
 */
using System.Linq;
using System.Text;
using Torsalor.Net;
using Torsalor.Windows.Events;
using Torsalor.Windows.Mvvm;

namespace Torsalor.Windows.ViewModels
{
    public class TrustWifiViewModel : ViewModelBase
    {
        private string _networkHeader;
        private string _networkMessage;
        private bool _trustedNetwork;
        private string _networkName;
        private string _toggleButtonLabel;

        public DelegateCommand ToggleTrustWifiCommand { get; set; }
        public DelegateCommand BackCommand { get; }

        public string NetworkHeader
        {
            get => _networkHeader;
            set => SetProperty(ref _networkHeader, value);
        }
        public string NetworkMessage
        {
            get => _networkMessage;
            set => SetProperty(ref _networkMessage, value);
        }
        public bool TrustedNetwork
        {
            get => _trustedNetwork;
            set => SetProperty(ref _trustedNetwork, value);
        }
        public string NetworkName
        {
            get => _networkName;
            set => SetProperty(ref _networkName, value);
        }
        public string ToggleButtonLabel
        {
            get => _toggleButtonLabel;
            set => SetProperty(ref _toggleButtonLabel, value);
        }

        private NavigateEvent NavigateEvent { get; }
        private SettingsSavedEvent SettingsSavedEvent { get; }

        public TrustWifiViewModel()
        {
            NavigateEvent = Events.Get<NavigateEvent>();
            SettingsSavedEvent = Events.Get<SettingsSavedEvent>();

            ToggleTrustWifiCommand = new DelegateCommand(OnToggleTrustWifi);
            BackCommand = new DelegateCommand(() => { NavigateEvent.Publish<MainViewModel>(); });

            Events.Get<TrustWifiEvent>().Subscribe(OnLoadWifi);
        }

        /// <summary>
        /// Load wireless information
        /// </summary>
        private void OnLoadWifi()
        {
            // With no Wi-Fi, or no connected interface below, nothing is updated and no navigation
            // happens, so the screen never opens.
            if (Connections.ConnectionTypeAvailable(ConnectionType.WiFi))
            {
                using (WlanClient wlanClient = new WlanClient())
                {
                    // Only the first interface in the Connected state is used; any others are
                    // ignored.
                    WlanClient.WlanInterface iface = wlanClient.Interfaces.FirstOrDefault(i => i.InterfaceState == Wlan.WlanInterfaceState.Connected);
                    if (iface != null)
                    {
                        Wlan.Dot11Ssid ssid = iface.CurrentConnection.wlanAssociationAttributes.dot11Ssid;
                        // The SSID buffer is fixed size, so only the first SsidLength bytes form
                        // the name. ASCII decoding turns any non-ASCII byte into '?'.
                        string networkName = Encoding.ASCII.GetString(ssid.Ssid, 0, (int)ssid.SsidLength);
                        // Set first because the three texts below are chosen from it.
                        TrustedNetwork = Settings.AutopilotTrustWifiNetworks.Contains(networkName);
                        NetworkName = networkName;
                        NetworkHeader = TrustedNetwork ? this["Label_DoNotTrustWifiNetwork"] : this["Label_TrustWifiNetwork"];
                        NetworkMessage = TrustedNetwork ? this["Message_DoNotTrustWifiNetwork"] : this["Message_TrustWifiNetwork"];
                        ToggleButtonLabel = TrustedNetwork ? this["Button_DoNotTrust"] : this["Button_Trust"];
                        NavigateEvent.Publish<TrustWifiViewModel>();
                    }
                }
            }
        }

        /// <summary>
        /// Trust or do not trust network
        /// </summary>
        private void OnToggleTrustWifi()
        {
            // Uses the name from the last load, so the toggle applies to the network that was
            // shown even if the connection has changed since.
            string networkName = NetworkName;
            // Contains and Remove work by name, so repeated toggles alternate between adding and
            // removing it.
            if (Settings.AutopilotTrustWifiNetworks.Contains(networkName))
            {
                Settings.AutopilotTrustWifiNetworks.Remove(networkName);
            }
            else
            {
                Settings.AutopilotTrustWifiNetworks.Add(networkName);
            }
            Settings.Save();
            NavigateEvent.Publish<MainViewModel>();
            SettingsSavedEvent.Publish();
        }
    }
}
