/*
 * Backs the VPN client's main window. It holds the bindable connection, server, alarm and
 * autopilot state, turns user commands into messages on the shared event bus, and drives the
 * shared dialer. ManageConnection is the one switch: OnPropertyChanged answers a change by calling
 * Connect or Disconnect, and the dialer's Connected, Disconnected and Error callbacks feed
 * ConnectionStatus back, which refreshes the status text and the animation. After login, OnLogin
 * loads the user, plan, servers and VPN template in that order, then may start up to three polling
 * threads for cyber alarms, autopilot and policy. Each thread ends once its field is cleared or
 * replaced. Policies fetched from the API can overwrite saved settings and lock parts of the UI.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torsalor.Clients;
using Torsalor.Net;
using Torsalor.OpenVPN;
using Torsalor.Service;
using Torsalor.Utilities;
using PeldeTo;
using Torsalor.Windows.Events;
using Torsalor.Windows.Models;
using Torsalor.Windows.Mvvm;
using Torsalor.Windows.Properties;
using Torsalor.Windows.Utilities;
using Microsoft.Win32;

namespace Torsalor.Windows.ViewModels
{
	/// <summary>
	/// Most reactions to state changes are routed through OnPropertyChanged, so assigning a
	/// property here often has side effects such as connecting, disconnecting or replaying
	/// animations.
	/// </summary>
	public sealed class MainViewModel : ViewModelBase
	{
		/// <summary>
		/// Trusted is set only by the autopilot loop, when the current network needs no tunnel.
		/// Error is used in autopilot mode when offline or after a failed connection. Manual mode
		/// reports Disconnected instead.
		/// </summary>
		public enum ConnectionState
		{
			Disconnected,
			Connecting,
			Connected,
			Disconnecting,
			Trusted,
			Error
		}

		private UserModel _user;
		private Grade _protectedGrade;
		private string _protectedLabel;
		private bool _hasAlarms;
		private Grade _alarmsGrade;
		private string _alarmsLabel;
		private string _cyberAlarmToolTip;
		private Grade _cyberAlarmGrade;
		private string _cyberAlarmLabel;
		private bool _manageConnection;
		private ConnectionState _connectionStatus;
		private string _connectionStatusText;
		private string _autopilotLabel;
		private ServerModel _selectedServer;
		private bool _selectedServerAlert;
		private bool _cyberAlarmAlert;
		private string _serverTag;
		private string _protocol;
		/// <summary>
		/// _killSwitchSetup and _killSwitchDisabled are always kept as opposites by the two
		/// property setters.
		/// </summary>
		private bool _killSwitchSetup;
		private bool _killSwitchDisabled;
		private bool _autopilotAvailable;
		private bool _trustNetworkAvailable;
		private bool _autopilot;
		private bool _autopilotWifi;
		private bool _autopilotTrustedWifi;
		public string _autopilotTrustedWifiLabel;
		private bool _advancedSettingsAvailable;
		private bool _serverSelectionAvailable;
		private bool _quitAvailable;
		private bool _minimizeToSysTray;
		private bool _offline;
		/// <summary>
		/// Set by the autopilot loop while it switches between a trusted network and a tunnel.
		/// While set, UpdateConnectionStatus skips the step back to the loading clip. Reaching
		/// Connected or Trusted clears it.
		/// </summary>
		private bool _switchTrust;

		/// <summary>
		/// These wake flags cut short the matching thread's sleep loop, so the next fetch or check
		/// runs within about a second instead of at the end of the full interval.
		/// </summary>
		private bool _cyberAlarmUpdate;
		private bool _autopilotUpdate;

		private bool _policyUpdate;

		/// <summary>
		/// Time of the last successful plan fetch. Connect fetches the plan again once this is more
		/// than five minutes old.
		/// </summary>
		private DateTime _userPlanDateStamp;

		/// <summary>
		/// A thread field serves as that thread's run token. A loop keeps going only while the
		/// field still refers to itself, so nulling or replacing the field stops the old thread at
		/// its next check.
		/// </summary>
		private Thread _cyberAlarmThread;
		private Thread _autopilotThread;
		private Thread _policyThread;

		/// <summary>
		/// Remembers whether a connection was wanted before a suspend or a connection error. Resume
		/// and HandleOnlineEvent restore ManageConnection from it.
		/// </summary>
		private bool _managingConnection;

		/// <summary>
		/// Latest alarm summary. It is null until the first successful fetch after each login, and
		/// UpdateCyberAlarmLabels shows dashes while it is null.
		/// </summary>
		private CyberAlarmModel _alarms;

		/// <summary>
		/// Last policy published by CheckUpdatePolicy. A newly fetched policy is published only
		/// when it differs from this one.
		/// </summary>
		private Policy _policy;

		public DelegateCommand SelectServerCommand { get; }
		public DelegateCommand ToggleConnectionCommand { get; }
		public DelegateCommand SettingsCommand { get; }
		public DelegateCommand AdvancedSettingsCommand { get; }
		public DelegateCommand UpdateCheckCommand { get; }
		public DelegateCommand SupportCommand { get; }
		public DelegateCommand LogoutCommand { get; }
		public DelegateCommand CloseCommand { get; }
		public DelegateCommand QuitCommand { get; }
		public DelegateCommand AutopilotCommand { get; }
		public DelegateCommand OfflineCommand { get; }
		public DelegateCommand TrustWifiCommand { get; }
		public DelegateCommand CyberAlarmCommand { get; }

		/// <summary>
		/// Process-wide dialer. The constructor attaches this view model's handlers to it.
		/// </summary>
		private static TorsalorDialer Dialer => TorsalorDialer.DefaultInstance;

		public UserModel User
		{
			get => _user;
			set => SetProperty(ref _user, value);
		}

		public Grade ProtectedGrade
		{
			get => _protectedGrade;
			set => SetProperty(ref _protectedGrade, value);
		}

		public string ProtectedLabel
		{
			get => _protectedLabel;
			set => SetProperty(ref _protectedLabel, value);
		}

		public bool HasAlarms
		{
			get => _hasAlarms;
			set => SetProperty(ref _hasAlarms, value);
		}

		public Grade AlarmsGrade
		{
			get => _alarmsGrade;
			set => SetProperty(ref _alarmsGrade, value);
		}

		public string AlarmsLabel
		{
			get => _alarmsLabel;
			set => SetProperty(ref _alarmsLabel, value);
		}

		public string CyberAlarmToolTip
		{
			get => _cyberAlarmToolTip;
			set => SetProperty(ref _cyberAlarmToolTip, value);
		}

		public Grade CyberAlarmGrade
		{
			get => _cyberAlarmGrade;
			set => SetProperty(ref _cyberAlarmGrade, value);
		}

		public string CyberAlarmLabel
		{
			get => _cyberAlarmLabel;
			set => SetProperty(ref _cyberAlarmLabel, value);
		}

		public bool ManageConnection
		{
			get => _manageConnection;
			set => SetProperty(ref _manageConnection, value);
		}

		public ConnectionState ConnectionStatus
		{
			get => _connectionStatus;
			set => SetProperty(ref _connectionStatus, value);
		}

		public string ConnectionStatusText
		{
			get => _connectionStatusText;
			set => SetProperty(ref _connectionStatusText, value);
		}

		public ObservableCollection<ServerModel> Servers { get; }

		public string AutopilotLabel
		{
			get => _autopilotLabel;
			set => SetProperty(ref _autopilotLabel, value);
		}

		public ServerModel SelectedServer
		{
			get => _selectedServer;
			set
			{
				SetProperty(ref _selectedServer, value);
				// The third argument raises the change under ServerTag, so the tag follows the
				// selection. It is the server's country code, or null when the selection is
				// cleared.
				SetProperty(ref _serverTag, value?.CountryCode, nameof(ServerTag));
			}
		}

		public bool SelectedServerAlert
		{
			get => _selectedServerAlert;
			set => SetProperty(ref _selectedServerAlert, value);
		}

		public bool CyberAlarmAlert
		{
			get => _cyberAlarmAlert;
			set => SetProperty(ref _cyberAlarmAlert, value);
		}

		public string ServerTag
		{
			get => _serverTag;
			set => SetProperty(ref _serverTag, value);
		}

		public string Protocol
		{
			get => _protocol;
			set => SetProperty(ref _protocol, value);
		}

		public bool KillSwitchSetup
		{
			get => _killSwitchSetup;
			set
			{
				// Each setter writes the other backing field first, so setting either property
				// keeps both in step. For example, KillSwitchSetup = true leaves
				// KillSwitchDisabled false.
				SetProperty(ref _killSwitchDisabled, !value, nameof(KillSwitchDisabled));
				SetProperty(ref _killSwitchSetup, value);
			}
		}

		public bool KillSwitchDisabled
		{
			get => _killSwitchDisabled;
			set
			{
				SetProperty(ref _killSwitchSetup, !value, nameof(KillSwitchSetup));
				SetProperty(ref _killSwitchDisabled, value);
			}
		}

		public bool AutopilotAvailable
		{
			get => _autopilotAvailable;
			set => SetProperty(ref _autopilotAvailable, value);
		}

		public bool TrustNetworkAvailable
		{
			get => _trustNetworkAvailable;
			set => SetProperty(ref _trustNetworkAvailable, value);
		}

		public bool Autopilot
		{
			get => _autopilot;
			set => SetProperty(ref _autopilot, value);
		}

		public bool AutopilotWifi
		{
			get => _autopilotWifi;
			set => SetProperty(ref _autopilotWifi, value);
		}

		public bool AutopilotTrustedWifi
		{
			get => _autopilotTrustedWifi;
			set => SetProperty(ref _autopilotTrustedWifi, value);
		}

		public string AutopilotTrustedWifiLabel
		{
			get => _autopilotTrustedWifiLabel;
			set => SetProperty(ref _autopilotTrustedWifiLabel, value);
		}

		public bool AdvancedSettingsAvailable
		{
			get => _advancedSettingsAvailable;
			set => SetProperty(ref _advancedSettingsAvailable, value);
		}

		public bool ServerSelectionAvailable
		{
			get => _serverSelectionAvailable;
			set => SetProperty(ref _serverSelectionAvailable, value);
		}

		public bool QuitAvailable
		{
			get => _quitAvailable;
			set => SetProperty(ref _quitAvailable, value);
		}

		public bool MinimizeToSysTray
		{
			get => _minimizeToSysTray;
			set => SetProperty(ref _minimizeToSysTray, value);
		}

		public bool Offline
		{
			get => _offline;
			set => SetProperty(ref _offline, value);
		}

		public bool SwitchTrust
		{
			get => _switchTrust;
			set => SetProperty(ref _switchTrust, value);
		}

		/// <summary>
		/// Holds the deferred Select projection made in OnLogin, so every enumeration runs
		/// FromServerResponse over the response again.
		/// </summary>
		private System.Collections.Generic.IEnumerable<ServerModel> AllServers { get; set; }

		/// <summary>
		/// Parsed from the saved string on every read. When the parse yields no value, it falls
		/// back to the enum's default member.
		/// </summary>
		private PeldeToProtocol ProtocolValue => Settings.Protocol.TryParseEnum<PeldeToProtocol>().GetValueOrDefault();

		private ServersLoadedEvent ServersLoadedEvent { get; }
		private NotificationEvent NotificationEvent { get; }
		private DialogEvent DialogEvent { get; }
		private SettingsEvent SettingsEvent { get; }
		private UpdateCheckEvent UpdateCheckEvent { get; }
		private LoadingEvent LoadingEvent { get; }
		private UserLoadedEvent UserLoadedEvent { get; }
		private NavigateEvent NavigateEvent { get; }
		private LogoutEvent LogoutEvent { get; }
		private WebOpenEvent WebOpenEvent { get; }
		private OfflineEvent OfflineEvent { get; }
		private CloseEvent CloseEvent { get; }
		private AnimationQueryEvent AnimationQueryEvent { get; }
		private AnimationEvent AnimationEvent { get; }
		private AnimationControlEvent AnimationControlEvent { get; }
		private PolicyUpdateEvent PolicyUpdateEvent { get; }

		/// <summary>
		/// Initial state is taken from Settings before any handler is attached, so these first
		/// assignments act only on the view model's own properties.
		/// </summary>
		public MainViewModel()
		{
			Servers = new ObservableCollection<ServerModel>();

			// The kill switch indicator follows the autopilot setting, both here and again in
			// OnSettingsSaved.
			KillSwitchSetup = Settings.Autopilot;
			MinimizeToSysTray = Settings.MinimizeToSysTray;
			Protocol = $": {ProtocolValue}";
			ConnectionStatusText = this["Label_NotConnected"];
			AutopilotTrustedWifiLabel = this["Label_TrustWifiNetwork"];
			AutopilotAvailable = true;
			// Starts as the tray setting alone. OnSettingsSaved later also takes the policy's
			// AllowQuit into account.
			QuitAvailable = MinimizeToSysTray;
			AdvancedSettingsAvailable = true;

			Dialer.Connected += OnConnected;
			Dialer.Disconnected += OnDisconnected;
			Dialer.CredentialsRequired += OnCredentialsRequired;
			Dialer.Error += OnError;

			SelectServerCommand = new DelegateCommand(() =>
			{
				Events.Get<ServerSelectionEvent>().Publish(SelectedServer);
			});

			ToggleConnectionCommand = new DelegateCommand(() =>
			{
				// While offline or in autopilot mode, the user cannot toggle. In autopilot mode,
				// the autopilot loop owns ManageConnection.
				if (Offline || Settings.Autopilot)
					return;
				// Flipping this leads OnPropertyChanged to call Connect or Disconnect.
				ManageConnection = !ManageConnection;
			});

			SettingsCommand = new DelegateCommand(() => Events.Get<SettingsEvent>().Publish());
			AdvancedSettingsCommand = new DelegateCommand(() => Events.Get<AdvancedSettingsEvent>().Publish());
			UpdateCheckCommand = new DelegateCommand(OnUpdateCheckCommand);
			SupportCommand = new DelegateCommand(() => Events.Get<WebOpenEvent>().Publish(this["Link_FAQ"]));
			LogoutCommand = new DelegateCommand(OnLogoutCommand);
			CloseCommand = new DelegateCommand(() => Events.Get<CloseEvent>().Publish());
			QuitCommand = new DelegateCommand(() => Events.Get<QuitEvent>().Publish());
			AutopilotCommand = new DelegateCommand(() => Events.Get<NavigateEvent>().Publish<SmartSafeViewModel>());
			// Only opens the autopilot page when autopilot is on. Otherwise the command does
			// nothing.
			OfflineCommand = new DelegateCommand(() =>
			{
				if (Settings.Autopilot)
					Events.Get<NavigateEvent>().Publish<SmartSafeViewModel>();
			});
			TrustWifiCommand = new DelegateCommand(() => Events.Get<TrustWifiEvent>().Publish());
			CyberAlarmCommand = new DelegateCommand(OnCyberAlarmCommand);

			#region Event Handling

			// Events used repeatedly are looked up once and kept in properties.
			ServersLoadedEvent = Events.Get<ServersLoadedEvent>();
			NotificationEvent = Events.Get<NotificationEvent>();
			DialogEvent = Events.Get<DialogEvent>();
			SettingsEvent = Events.Get<SettingsEvent>();
			UpdateCheckEvent = Events.Get<UpdateCheckEvent>();
			LoadingEvent = Events.Get<LoadingEvent>();
			UserLoadedEvent = Events.Get<UserLoadedEvent>();
			NavigateEvent = Events.Get<NavigateEvent>();
			LogoutEvent = Events.Get<LogoutEvent>();
			WebOpenEvent = Events.Get<WebOpenEvent>();
			OfflineEvent = Events.Get<OfflineEvent>();
			AnimationQueryEvent = Events.Get<AnimationQueryEvent>();
			AnimationEvent = Events.Get<AnimationEvent>();
			AnimationControlEvent = Events.Get<AnimationControlEvent>();
			PolicyUpdateEvent = Events.Get<PolicyUpdateEvent>();

			Events.Get<ServerSelectedEvent>().Subscribe(HandleServerSelectedEvent);
			Events.Get<OnlineEvent>().Subscribe(HandleOnlineEvent);
			OfflineEvent.Subscribe(HandleOfflineEvent);
			NavigateEvent.Subscribe(OnNavigate);
			Events.Get<SettingsSavedEvent>().Subscribe(OnSettingsSaved);
			Events.Get<LoggedInEvent>().Subscribe(OnLogin);
			Events.Get<LoggedOutEvent>().Subscribe(OnLoggedOut);
			Events.Get<ExitEvent>().Subscribe(OnExit);
			Events.Get<PowerModeEvent>().Subscribe(OnPowerModeChanged);
			// A language change rebuilds the localized status text and the grade label.
			Events.Get<LanguageChangedEvent>().Subscribe(() =>
			{
				UpdateConnectionStatus();
				UpdateCyberAlarmLabels();
			});

			PolicyUpdateEvent.Subscribe(OnPolicyUpdate);

			#endregion
		}

		/// <summary>
		/// Users with the alarm feature open the alarm view with the latest data. Other users are
		/// sent to an upgrade page.
		/// </summary>
		private async void OnCyberAlarmCommand()
		{
			if (User.HasAlarms)
			{
				// No data has arrived yet, so the polling thread is only woken to fetch at once.
				// The view opens on a later click, after the data has arrived.
				if (_alarms == null)
				{
					_cyberAlarmUpdate = true;
				}

				if (_alarms != null)
				{
					// Alarms count as active only when a server is selected and that server
					// supports them.
					_alarms.AlarmsActive = SelectedServer != null && SelectedServer.IsAlarms;
					Events.Get<CyberAlarmEvent>().Publish(_alarms);
				}
			}
			else
			{
				// The localized upgrade link is the fallback. A successful auto-auth request
				// replaces it with a signed-in URL.
				string link = this["Link_Upgrade"];

				ClientResponse<Torsalor.Models.AutoAuthUrlResponse, Torsalor.Models.ErrorResponse> response = await Api.GetAutoAuthUrl("clientarea.php");
				if (response.Success)
				{
					link = response.Result.url;
				}

				Events.Get<WebOpenEvent>().Publish(link);
			}
		}

		/// <summary>
		/// Rebuilds Servers sorted by FullName, then picks a selection. It keeps the current one;
		/// otherwise it uses the saved AutoConnectTo name; otherwise the nearest server by
		/// Distance.
		/// </summary>
		private void BuildServerList()
		{
			if (AllServers == null)
				return;

			Servers.Clear();

			AllServers.OrderBy(s => s.FullName).ForEach(Servers.Add);

			// Example: AutoConnectTo is "ab" but no server has that ShortName. The selection stays
			// null; with BestServer on, a best-server request starts with no country. Because that
			// call is async void, the nearest-server fallback below runs first, and the request's
			// result replaces it later.
			if (SelectedServer == null && !Settings.AutoConnectTo.NullOrEmpty())
			{
				ServerModel server = Servers.FirstOrDefault(s => s.ShortName == Settings.AutoConnectTo);

				SelectedServer = server;
				if (Settings.BestServer)
					SelectBestServer();
			}

			if (SelectedServer == null)
			{
				ServerModel server = Servers.OrderBy(s => s.Distance).FirstOrDefault();

				SelectedServer = server;
			}
		}

		/// <summary>
		/// Restores the firewall, refreshes the plan when the stamp is stale, and then asks the
		/// dialer to connect to the selected server.
		/// </summary>
		private async void Connect()
		{
			KillSwitchRestore();

			if (User != null)
			{
				// Example: plan fetched at 10:00. Connecting at 10:04 skips the request, while
				// connecting at 10:06 fetches the plan again. The stamp starts at
				// DateTime.MinValue, so with no earlier fetch the plan is always requested.
				if (_userPlanDateStamp < DateTime.Now.AddMinutes(-5))
				{
					ClientResponse<Torsalor.Models.PlanResponse, Torsalor.Models.ErrorResponse> response = await Api.PlanInformation();

					if (response.Success)
					{
						User.UpdatePlan(response.Result);
						_userPlanDateStamp = DateTime.Now;

						// An inactive plan shows its dialog in CheckPlanStatus. Clearing
						// ManageConnection then runs Disconnect through OnPropertyChanged. A
						// failed plan request does not block the connection.
						if (!CheckPlanStatus())
						{
							ManageConnection = false;
							return;
						}
					}
				}
			}

			// With no server selected, nothing happens and ConnectionStatus keeps its value.
			if (SelectedServer != null)
			{
				ConnectionStatus = ConnectionState.Connecting;

				Dialer.Connect(SelectedServer.Address, ProtocolValue);
			}
		}

		/// <summary>
		/// Asks the API for the best server within the given server's country, using the saved P2P,
		/// streaming and B2B filters. It then selects the listed server with the same GroupName,
		/// compared case-insensitively.
		/// </summary>
		private async void SelectBestServer(ServerModel preSelectedServer = null)
		{
			if (preSelectedServer == null)
				preSelectedServer = SelectedServer;

			string countryCode = preSelectedServer?.CountryCode;
			// Alarm servers are allowed only when both the hint server and the user support
			// alarms. A null hint means no country and no alarms.
			bool allowAlarms = preSelectedServer?.IsAlarms == true && User?.HasAlarms == true;

			ClientResponse<Torsalor.Models.ServerResponse, Torsalor.Models.ErrorResponse> response = await Api.BestServer(allowAlarms, Settings.FilterP2P, Settings.FilterStreaming, Settings.FilterB2B, countryCode);
			if (response.Success)
			{
				ServerModel bestServer = ServerModel.FromServerResponse(response.Result);
				ServerModel item =
					Servers.FirstOrDefault(
						s => string.Equals(s.GroupName, bestServer.GroupName, StringComparison.InvariantCultureIgnoreCase));

				// If no listed server matches the returned group, the selection becomes null. A
				// failed request leaves the selection unchanged.
				SelectedServer = item;
			}
		}

		/// <summary>
		/// Disconnecting is set first so the UI shows the transition. The dialer's Disconnected
		/// callback decides the final state, which may be a reconnect.
		/// </summary>
		private void Disconnect()
		{
			ConnectionStatus = ConnectionState.Disconnecting;

			Dialer.Disconnect();
		}

		private void KillSwitchRestore() => TorsalorServiceController.FirewallRestore();
		/// <summary>
		/// Does nothing when nobody is logged in. With Shadowsocks, the service is asked to monitor
		/// instead of changing the firewall.
		/// </summary>
		private void KillSwitchDisableUnsecure()
		{
			if (User != null)
			{
				if (ProtocolValue == PeldeToProtocol.Shadowsocks)
				{
					TorsalorServiceController.MonitorOpenVPN();
				}
				else
				{
					TorsalorServiceController.FirewallDisableUnsecure();
				}
			}
		}

		private void FilterDisableUnsecureTraffic() => TorsalorServiceController.DisableUnsecureTraffic();
		private void FilterRestoreTraffic() => TorsalorServiceController.RestoreTraffic();

		/// <summary>
		/// May run on the polling thread or an async continuation. The thread's culture is
		/// therefore set to the saved language first, so the localized lookups below match the UI.
		/// If no culture maps to that setting, the current culture stays.
		/// </summary>
		private void UpdateCyberAlarmLabels()
		{
			var defaultCulture = Thread.CurrentThread.CurrentCulture;
			var culture = ((TorsalorLanguage)Settings.Language).ToCulture() ?? defaultCulture;

			if (Thread.CurrentThread.CurrentCulture != culture)
			{
				try
				{
					Thread.CurrentThread.CurrentCulture = culture;
					Thread.CurrentThread.CurrentUICulture = culture;
				}
				catch (Exception ex)
				{
					// A failure to set the culture is only logged. The labels are still filled, in
					// whatever culture the thread has.
					Log.Write($"Set culture ({culture.Name}) failed: {ex}", "cyberalarm");
				}
			}

			if (_alarms == null)
			{
				ProtectedLabel = "-";
				AlarmsLabel = "-";
				CyberAlarmLabel = "-";
				ProtectedGrade = Grade.Unknown;
				AlarmsGrade = Grade.Unknown;
				CyberAlarmGrade = Grade.Unknown;
			}
			else
			{
				ProtectedLabel = _alarms.BytesProtected.FormatBytes();
				AlarmsLabel = _alarms.Alarms.ToString();
				// The label key is built from the grade name. If the lookup returns null, the raw
				// enum name is shown.
				string gradeLabel = this[$"Label_Grade_{_alarms.CyberAlarmGrade}"];
				CyberAlarmLabel = gradeLabel ?? _alarms.CyberAlarmGrade.ToString();
				ProtectedGrade = _alarms.ProtectedGrade;
				AlarmsGrade = _alarms.AlarmsGrade;
				CyberAlarmGrade = _alarms.CyberAlarmGrade;
			}
		}

		/// <summary>
		/// Runs whenever Autopilot, ConnectionStatus or Offline changes, and also on language
		/// changes and when this view is shown. It sets the status text and then chooses the
		/// animation from the mode, the state and the clip played last.
		/// </summary>
		private void UpdateConnectionStatus()
		{
			// Offline hides every connection state behind the same "check connection" text that
			// Error uses.
			if (Offline)
			{
				ConnectionStatusText = this["Label_CheckConnection"];
			}
			else
			{
				switch (ConnectionStatus)
				{
					case ConnectionState.Trusted:
						ConnectionStatusText = this["Label_Trusted"];
						break;

					case ConnectionState.Disconnected:
						ConnectionStatusText = this["Label_NotConnected"];
						break;

					case ConnectionState.Connecting:
						ConnectionStatusText = this["Label_Connecting"];
						break;

					case ConnectionState.Connected:
						ConnectionStatusText = this["Label_Connected"];
						break;

					case ConnectionState.Disconnecting:
						ConnectionStatusText = this["Label_Disconnecting"];
						break;

					case ConnectionState.Error:
						ConnectionStatusText = this["Label_CheckConnection"];
						break;
				}
			}

			AutopilotLabel = Settings.Autopilot ? this["Button_SmartSafeAuto"] : this["Button_SmartSafeManual"];

			// Each AnimationEvent call lists the transition clip first and the target clip after
			// it. Autopilot mode uses the loading, connected, trusted and error clips. Manual mode
			// uses the toggle clips.
			AnimationDetailsModel animationDetails = AnimationQueryEvent.Publish();

			string lastAnimationName = animationDetails.LastAnimationName;
			// Nothing has played yet, so the matching resting clip is shown without a transition.
			if (lastAnimationName == null)
			{
				if (Settings.Autopilot || Offline)
					AnimationEvent.Publish("loading");
				else
					AnimationEvent.Publish(false, "toggle-disconnecting-to-off");
			}
			else
			{
				if (Settings.Autopilot)
				{
					switch (ConnectionStatus)
					{
						case ConnectionState.Disconnected:
						case ConnectionState.Connecting:
							// With SwitchTrust clear, an "error" clip also enters this branch and
							// jumps straight to loading. The error-to-loading transition below is
							// reached only while SwitchTrust is set.
							if (!SwitchTrust && lastAnimationName != "loading")
							{
								if (lastAnimationName == "trusted")
									AnimationEvent.Publish("trusted-to-loading", "loading");
								else if (lastAnimationName == "connected")
									AnimationEvent.Publish("connected-to-loading", "loading");
								else
									AnimationEvent.Publish("loading");
							}
							else if (lastAnimationName == "error")
								AnimationEvent.Publish("error-to-loading", "loading");
							break;

						case ConnectionState.Connected:
							if (lastAnimationName != "connected")
								AnimationEvent.Publish(lastAnimationName == "trusted" ? "trusted-to-connected" : "loading-to-connected", "connected");
							SwitchTrust = false;
							break;

						case ConnectionState.Disconnecting:
							if (!SwitchTrust && lastAnimationName != "loading")
								AnimationEvent.Publish("connected-to-loading", "loading");
							break;

						case ConnectionState.Trusted:
							if (lastAnimationName != "trusted")
							{
								if (lastAnimationName == "error")
									AnimationEvent.Publish("error-to-loading", "loading", "loading-to-trusted", "trusted");
								else if (lastAnimationName == "connected")
									AnimationEvent.Publish("connected-to-trusted", "trusted");
								else
									AnimationEvent.Publish("loading-to-trusted", "trusted");
							}
							SwitchTrust = false;
							break;

						case ConnectionState.Error:
							// Only one of these three checks can match. Any other last clip, such
							// as a toggle clip left over from manual mode, gets no new animation
							// here.
							if (lastAnimationName != "error")
							{
								if (lastAnimationName == "trusted")
									AnimationEvent.Publish("trusted-to-loading", "loading", "loading-to-error", "error");
								if (lastAnimationName == "connected")
									AnimationEvent.Publish("connected-to-loading", "loading", "loading-to-error", "error");
								if (lastAnimationName == "loading")
									AnimationEvent.Publish("loading-to-error", "error");
							}
							break;
					}
				}
				else
				{
					switch (ConnectionStatus)
					{
						case ConnectionState.Disconnected:
						case ConnectionState.Trusted:
							if (Offline)
							{
								if (lastAnimationName != "loading")
									AnimationEvent.Publish("loading");
							}
							else if (lastAnimationName != "toggle-disconnecting-to-off")
							{
								AnimationEvent.Publish(false, "toggle-disconnecting-to-off");
							}
							break;

						case ConnectionState.Connecting:
							if (lastAnimationName != "toggle-connecting")
							{
								if (lastAnimationName == "toggle-disconnecting-to-off")
									AnimationEvent.Publish("toggle-off-to-connecting", "toggle-connecting");
								else
									AnimationEvent.Publish("toggle-connecting");
							}
							break;

						case ConnectionState.Connected:
							if (lastAnimationName != "toggle-on")
								AnimationEvent.Publish("toggle-connecting-to-on", "toggle-on");
							break;

						case ConnectionState.Disconnecting:
							// While ManageConnection is still on, a disconnect is part of a
							// reconnect, for example after a server change. The connecting toggle
							// is shown instead of the disconnecting one.
							if (!ManageConnection && lastAnimationName != "toggle-disconnecting")
								AnimationEvent.Publish("toggle-on-to-disconnecting", "toggle-disconnecting");
							else if (ManageConnection)
								AnimationEvent.Publish("toggle-connecting");
							break;
					}
				}
			}

			// Playback is resumed when nothing is playing or only a loop is playing, so a one-shot
			// transition already running is not restarted.
			if (!animationDetails.Playing || animationDetails.PlayingLoop)
				AnimationControlEvent.Play();
		}

		/// <summary>
		/// Each call with an alarm-enabled user starts a fresh polling thread. Assigning it to the
		/// field makes any earlier thread exit within about a second.
		/// </summary>
		private void ManageCyberAlarm()
		{
			bool flag = User != null && User.HasAlarms;
			HasAlarms = flag;
			if (flag)
			{
				_cyberAlarmThread = new Thread(CyberAlarmThread) { Name = "CyberAlarmThread" };
				_cyberAlarmThread.Start();
			}
			else
			{
				// Clearing the field stops any running poller. The tooltip then offers the upsell,
				// and the labels show dashes when no data has been kept.
				_cyberAlarmThread = null;
				CyberAlarmAlert = true;
				CyberAlarmToolTip = this["Label_CyberAlarmUpsell"];
				UpdateCyberAlarmLabels();
			}
		}

		/// <summary>
		/// Starts or stops the autopilot loop when the Autopilot property and the saved setting
		/// disagree. It always sets the wake flag, so a running loop checks the network again at
		/// once.
		/// </summary>
		private void ManageAutopilot()
		{
			SwitchTrust = false;
			_autopilotUpdate = true;
			if (User != null)
			{
				// Example: after going offline, AutopilotThread set Autopilot to false while the
				// setting stayed on. The next call here therefore starts a new thread.
				if (Autopilot != Settings.Autopilot)
				{
					if (Settings.Autopilot)
					{
						_autopilotThread = new Thread(AutopilotThread) { Name = "AutopilotThread" };
						_autopilotThread.Start();
					}
					else
					{
						_autopilotThread = null;
					}
					Autopilot = Settings.Autopilot;
				}
				else if (ConnectionStatus == ConnectionState.Error)
				{
					// With the mode unchanged, a pending Error state is reset to Disconnected, and
					// the woken loop settles it again.
					ConnectionStatus = ConnectionState.Disconnected;
				}
			}
			else
			{
				_autopilotThread = null;
				Autopilot = false;
			}
		}

		/// <summary>
		/// With a user, fetches the policy; polling starts only if that policy is new and not
		/// Policy.Empty. In every other case, including logout and an unchanged or failed fetch, a
		/// policy built from no API result is published instead.
		/// </summary>
		private async void ManagePolicies()
		{
			bool available = User != null;
			if (available)
				available = await CheckUpdatePolicy();

			if (available && !_policy.Equals(Policy.Empty))
			{
				_policyThread = new Thread(PolicyThread) { Name = "PolicyThread" };
				_policyThread.Start();
			}
			else
			{
				_policyThread = null;
				PolicyUpdateEvent.Publish(Policy.FromApiResult(null));
			}
		}

		/// <summary>
		/// Fetches the alarm summary about every 300 seconds, or sooner when _cyberAlarmUpdate is
		/// set. UpdateCyberAlarm is async void, so the wait starts without waiting for the request.
		/// </summary>
		private void CyberAlarmThread()
		{
			Thread currentThread = _cyberAlarmThread;

			while (_cyberAlarmThread != null && _cyberAlarmThread == currentThread)
			{
				_cyberAlarmUpdate = false;
				CyberAlarmAlert = false;
				CyberAlarmToolTip = this["Label_CyberAlarm"];

				Log.Write("Retrieving Cyber Alarm data.", "cyberalarm");
				UpdateCyberAlarm();

				// This check compares against Thread.CurrentThread, so replacing the field ends
				// the wait within one second.
				for (int i = 0; i < 300 && _cyberAlarmThread != null && _cyberAlarmThread == Thread.CurrentThread && !_cyberAlarmUpdate; i++)
				{
					Thread.Sleep(1000);
				}
			}
		}

		/// <summary>
		/// Asks for the month up to now. AddMonths clamps the day, so March 31 gives a start date
		/// of the last day of February. A failure keeps the previous _alarms.
		/// </summary>
		private async void UpdateCyberAlarm()
		{
			DateTime date = DateTime.Now;
			ClientResponse<Torsalor.Models.AlarmSummaryResponse, Torsalor.Models.ErrorResponse> response = await Api.AlarmSummary(date.AddMonths(-1), date);

			if (response.Success)
			{
				_alarms = CyberAlarmModel.FromAlarmsSummaryResponse(response.Result);
				UpdateCyberAlarmLabels();
			}
			else
			{
				Log.Write($"Failed to retrieve Cyber Alarms data: {response.Error}");
			}
		}

		/// <summary>
		/// Clears ManageConnection, so any tunnel is dropped, and waits for the state to settle. It
		/// then rechecks the network about every 10 seconds and sets ManageConnection to whether a
		/// tunnel is needed.
		/// </summary>
		private void AutopilotThread()
		{
			ManageConnection = false;

			// Waits in one-second steps until the disconnect has settled into Disconnected,
			// Trusted or Error.
			while (_autopilotThread != null && _autopilotThread == Thread.CurrentThread && ConnectionStatus != ConnectionState.Disconnected &&
			       ConnectionStatus != ConnectionState.Trusted && ConnectionStatus != ConnectionState.Error)
			{
				Thread.Sleep(1000);
			}

			NetworkInterface currentInterface = Connections.GetInterfaceForHost("api1.peldeto.com");

			// No interface reaches the API host, so autopilot is switched off and the offline
			// handling takes over. ManageAutopilot restarts the loop later.
			if (currentInterface == null)
			{
				Autopilot = false;
				_autopilotThread = null;
				OfflineEvent.Publish();
				return;
			}

			WlanClient client = null;
			// The WLAN client is created only when Wi-Fi exists. The using statement accepts null
			// and then disposes nothing.
			if (Connections.ConnectionTypeAvailable(ConnectionType.WiFi))
				client = new WlanClient();

			Log.Write($"Interface Type: {currentInterface.NetworkInterfaceType}", "autopilot");

			using (client)
			{
				Thread currentThread;

				while ((currentThread = _autopilotThread) != null && currentThread == Thread.CurrentThread)
				{
					_autopilotUpdate = false;

					// The GUID is taken before UpdateInterface, so the Wi-Fi check compares the
					// adapter against the interface as it was at the start of this round.
					Guid currentInterfaceGuid = new Guid(currentInterface.Id);

					// A tunnel is assumed to be needed unless the connection type is trusted by
					// the settings below.
					bool login = true;
					Connections.UpdateInterface(ref currentInterface);

					if (currentInterface == null || currentInterface.OperationalStatus != OperationalStatus.Up)
					{
						Autopilot = false;
						_autopilotThread = null;
						ManageConnection = false;
						OfflineEvent.Publish();
						return;
					}

					ConnectionType connectionType = Connections.GetConnectionType(currentInterface);
					switch (connectionType)
					{
						case ConnectionType.Ethernet:
							if (Settings.AutopilotTrustCabled)
								login = false;
							break;

						case ConnectionType.Data:
							if (Settings.AutopilotTrustMobile)
								login = false;
							break;

						case ConnectionType.WiFi:
							// The Wi-Fi trust option is offered only when policy allows both
							// autopilot changes and trusted networks.
							AutopilotWifi = AutopilotAvailable && TrustNetworkAvailable;
							if (client != null)
							{
								try
								{
									WlanClient.WlanInterface wlanInterface = client.Interfaces.FirstOrDefault(i => i.InterfaceState == Wlan.WlanInterfaceState.Connected);

									if (wlanInterface != null)
									{
										Wlan.Dot11Ssid ssid = wlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid;
										// Only the first SsidLength bytes of the SSID buffer
										// belong to the name.
										string networkName = Encoding.ASCII.GetString(ssid.Ssid, 0, (int)ssid.SsidLength);

										if (Settings.AutopilotTrustWifiNetworks.Contains(networkName))
										{
											// The network is trusted only when its name is listed
											// and the connected Wi-Fi adapter is the one carrying
											// traffic. A listed Wi-Fi name does not count while
											// another adapter carries the traffic.
											if (wlanInterface.InterfaceGuid.Equals(currentInterfaceGuid))
												login = false;
										}
										// This is updated only when a connected Wi-Fi interface
										// was found. Otherwise the previous value stays.
										AutopilotTrustedWifi = !login;
									}
								}
								catch (Exception ex)
								{
									Log.Write(ex);
								}
							}
							break;
					}

					// Example: on cabled Ethernet with AutopilotTrustCabled on, login is false.
					// The loop clears ManageConnection, which disconnects, and during the waits
					// below the state becomes Trusted.
					if (ManageConnection != login && User != null)
					{
						SwitchTrust = true;
						Log.Write($"Manage Connection: {login}", "autopilot");
						ManageConnection = login;
					}

					for (int i = 0; i < 10 && _autopilotThread != null && _autopilotThread == Thread.CurrentThread && !_autopilotUpdate; i++)
					{
						if (!login)
						{
							// Once the tunnel is down on a trusted network, the state is marked
							// Trusted. SwitchTrust keeps the animation from passing through
							// loading.
							if (ConnectionStatus == ConnectionState.Disconnected || ConnectionStatus == ConnectionState.Error)
							{
								SwitchTrust = true;
								ConnectionStatus = ConnectionState.Trusted;
							}
						}
						Thread.Sleep(1000);
					}
				}

				SwitchTrust = false;

				AutopilotWifi = false;
				AutopilotTrustedWifi = false;

				// When the loop has ended because autopilot was turned off, a leftover Trusted
				// state falls back to Disconnected.
				if (ConnectionStatus == ConnectionState.Trusted && !Settings.Autopilot)
				{
					ConnectionStatus = ConnectionState.Disconnected;
				}
			}
		}

		/// <summary>
		/// Fetches the policy about every 120 seconds, or sooner when _policyUpdate is set.
		/// UpdatePolicy is not awaited here.
		/// </summary>
		private void PolicyThread()
		{
			while (_policyThread != null && _policyThread == Thread.CurrentThread)
			{
				_policyUpdate = false;
				Log.Write("Checking policy for user.", "policy");
				UpdatePolicy();
				for (int i = 0; i < 120 && _policyThread != null && _policyThread == Thread.CurrentThread && !_policyUpdate; i++)
				{
					Thread.Sleep(1000);
				}
			}
		}

		private async void UpdatePolicy() => await CheckUpdatePolicy();
		/// <summary>
		/// Returns true only when a policy was fetched and differs from the stored one; in that
		/// case it is stored and published. An equal policy or a failed request returns false and
		/// keeps _policy.
		/// </summary>
		private async Task<bool> CheckUpdatePolicy()
		{
			ClientResponse<Torsalor.Models.PolicyResponse, Torsalor.Models.ErrorResponse> response = await Api.Policy();

			if (response.Success)
			{
				Policy policy = Policy.FromApiResult(response.Result);

				if (_policy == null || !_policy.Equals(policy))
				{
					_policy = policy;
					PolicyUpdateEvent.Publish(_policy);
					return true;
				}
			}
			else
			{
				Log.Write($"Failed to retrieve Policy: {response.Error}");
			}

			return false;
		}

		/// <summary>
		/// Applies a published policy to the UI and the settings. When the policy does not apply,
		/// everything is unlocked and saved without raising SettingsSavedEvent.
		/// </summary>
		private void OnPolicyUpdate(Policy policy)
		{
			if (!policy.ApplyPolicy)
			{
				AutopilotAvailable = true;
				TrustNetworkAvailable = true;
				AdvancedSettingsAvailable = true;
				ServerSelectionAvailable = true;
				Settings.StartMinimized = false;

				Settings.Save();
				return;
			}

			// A policy that lists trusted networks locks the list, and the saved list is made
			// equal to it.
			TrustNetworkAvailable = policy.AutopilotTrustedNetworks == null;
			if (policy.AutopilotTrustedNetworks != null)
			{
				// The removals work on a copy, so they never change the collection being
				// enumerated.
				string[] trustedWifiNetworks = new string[Settings.AutopilotTrustWifiNetworks.Count];
				Settings.AutopilotTrustWifiNetworks.CopyTo(trustedWifiNetworks, 0);

				foreach (string network in trustedWifiNetworks)
				{
					if (!policy.AutopilotTrustedNetworks.Contains(network))
						Settings.AutopilotTrustWifiNetworks.Remove(network);
				}

				foreach (string network in policy.AutopilotTrustedNetworks)
				{
					if (!Settings.AutopilotTrustWifiNetworks.Contains(network))
						Settings.AutopilotTrustWifiNetworks.Add(network);
				}
			}

			ServerSelectionAvailable = !policy.IsServerManaged;

			// A server-managed policy turns off best-server choice and selects the policy's server
			// by ShortName. If that server is not listed, the current selection stays.
			if (policy.IsServerManaged)
			{
				Settings.BestServer = false;
				ServerModel server = Servers.FirstOrDefault(s => s.ShortName == policy.Server);
				if (server != null)
				{
					SelectedServer = server;
				}
			}
			else
			{
				ServerModel currentServer = SelectedServer;
				// FilterCA requires alarm servers and FilterPro requires B2B servers. If none is
				// listed, currentServer is null, and SelectBestServer falls back to the current,
				// non-compliant selection as its hint.
				if (currentServer == null || (policy.FilterCA && !currentServer.IsAlarms) || (policy.FilterPro && !currentServer.IsB2B))
				{
					currentServer = Servers.FirstOrDefault(s => (!policy.FilterCA || s.IsAlarms) && (!policy.FilterPro || s.IsB2B));
					SelectBestServer(currentServer);
				}
			}

			// A policy that forces autopilot hides the autopilot choice and the Wi-Fi trust
			// option.
			AutopilotAvailable = !policy.Autopilot;
			AdvancedSettingsAvailable = policy.AllowAdvancedSettings;

			if (policy.Autopilot)
			{
				AutopilotWifi = false;
				Settings.Autopilot = true;
			}

			Settings.StartMinimized = policy.StartMinimized;

			// Each optional field overrides its setting only when the policy sets it.
			if (policy.AutopilotTrustCabled != null)
				Settings.AutopilotTrustCabled = policy.AutopilotTrustCabled.Value;

			if (policy.Protocol != null)
				Settings.Protocol = policy.Protocol;

			if (!policy.AllowQuit)
				Settings.MinimizeToSysTray = true;

			if (policy.DnsLeakPrevention != null)
				Settings.DnsLeakPrevention = policy.DnsLeakPrevention.Value;

			Settings.Save();

			// OnSettingsSaved then reapplies the changed settings to the UI, the firewall and the
			// autopilot loop.
			Events.Get<SettingsSavedEvent>().Publish();
		}

		private void OnConnected(object sender, EventArgs e)
		{
			ConnectionStatus = ConnectionState.Connected;
			Events.Get<ConnectedEvent>().Publish();
			NotificationEvent.Publish("PELDETO", Resources.Message_SecureConnection);

			// In autopilot mode the kill switch and the traffic filter are applied once the tunnel
			// is up.
			if (Settings.Autopilot)
			{
				KillSwitchDisableUnsecure();
				FilterDisableUnsecureTraffic();
			}

			if (ProtocolValue != PeldeToProtocol.Shadowsocks && Settings.DnsLeakPrevention)
				TorsalorServiceController.UpdateDns();

			// The feedback prompt appears only when no policy applies. Example: a counter of 1
			// drops to 0 and shows the prompts. A counter already at 0 is never decremented, so
			// the prompt appears only once.
			if (_policy == null || !_policy.ApplyPolicy)
			{
				if (Settings.FeedbackCounter > 0)
				{
					Settings.FeedbackCounter--;
					Settings.Save();
					if (Settings.FeedbackCounter == 0)
					{
						DialogEvent.Publish("PELDETO", Resources.Message_EnjoyingApp, Resources.Button_Yes, Resources.Button_NotReally);

						// The answer to the first dialog is not read. Only this one decides, and
						// 0, the first button, opens the rating link.
						var result = DialogEvent.Publish("PELDETO", Resources.Message_Feedback, Resources.Button_Yes, Resources.Button_NoThanks);

						if (result == 0)
						{
							WebOpenEvent.Publish(Resources.Link_Rating);
						}
					}
				}
			}
		}

		/// <summary>
		/// DNS is restored before anything else. When ManageConnection is still on, the disconnect
		/// was a drop or a server or protocol change, and the client reconnects at once without
		/// restoring traffic.
		/// </summary>
		private void OnDisconnected(object sender, EventArgs e)
		{
			TorsalorServiceController.RestoreDns();
			NotificationEvent.Publish("PELDETO", Resources.Message_UnsecureConnection);
			Events.Get<DisconnectedEvent>().Publish();

			if (ManageConnection)
			{
				Connect();
				return;
			}

			FilterRestoreTraffic();

			// In autopilot mode while offline, the result is shown as Error instead of
			// Disconnected.
			ConnectionStatus = Settings.Autopilot && Offline ? ConnectionState.Error : ConnectionState.Disconnected;

			if (Settings.Autopilot)
				KillSwitchRestore();

			// With best-server choice on, a new server is picked after each deliberate disconnect.
			if (Settings.BestServer)
				SelectBestServer();
		}

		private void OnCredentialsRequired(object sender, CredentialsEventArgs e)
		{
			// The stored credentials are used with the user name replaced by the account email. A
			// user must be logged in.
			CredentialManager credManager = new CredentialManager("PeldeTo");
			NetworkCredential credentials = credManager.GetCredentials();

			credentials.UserName = User.Email;

			e.Credentials = credentials;
		}

		/// <summary>
		/// The dialog appears only in manual mode. ManageConnection is saved for HandleOnlineEvent
		/// and then cleared, which disconnects; the plan is checked again to explain the failure.
		/// </summary>
		private async void OnError(object sender, ConnectionErrorEventArgs e)
		{
			Log.Write($"Connection Error: {e}", "main");

			if (!Settings.Autopilot)
				DialogEvent.Publish("PELDETO", Resources.Message_ConnectionFailed);

			_managingConnection = ManageConnection;
			ManageConnection = false;
			ConnectionStatus = Settings.Autopilot ? ConnectionState.Error : ConnectionState.Disconnected;

			// An inactive plan shows its dialog. An active plan in autopilot mode restores the
			// firewall. If the request fails in manual mode, the client is treated as offline.
			ClientResponse<Torsalor.Models.PlanResponse, Torsalor.Models.ErrorResponse> response = await Api.PlanInformation();
			if (response.Success)
			{
				User.UpdatePlan(response.Result);
				_userPlanDateStamp = DateTime.Now;

				if (!CheckPlanStatus())
				{
					ManageConnection = false;
				}
				else if (Settings.Autopilot)
				{
					KillSwitchRestore();
				}
			}
			else if (!Settings.Autopilot)
			{
				OfflineEvent.Publish();
			}
		}

		/// <summary>
		/// The central reaction point for property changes. Only the cases below have side effects.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			switch (propertyName)
			{
				case nameof(Autopilot):
				case nameof(ConnectionStatus):
				case nameof(Offline):
					UpdateConnectionStatus();
					break;

				case nameof(KillSwitchSetup):
					if (KillSwitchSetup && ConnectionStatus == ConnectionState.Connected)
					{
						KillSwitchDisableUnsecure();
					}
					break;

				case nameof(ManageConnection):
					if (ManageConnection)
						Connect();
					else
						Disconnect();
					break;

				case nameof(SelectedServer):
				case nameof(Protocol):
					// While the server list is empty, during logout or before servers load,
					// selection changes are ignored.
					if (!Servers.Any())
						return;

					if (SelectedServer != null)
					{
						// The warning flags a server without alarm support for a user who has the
						// feature. The chosen server is saved for the next start.
						SelectedServerAlert = User.HasAlarms && !SelectedServer.IsAlarms;
						Settings.AutoConnectTo = SelectedServer.ShortName;

						// Example: while connected, picking a server with another address calls
						// Disconnect. OnDisconnected still sees ManageConnection on and connects
						// to the new server. A protocol change does the same.
						if (Dialer.Server == null || Dialer.Server != SelectedServer.Address || propertyName == nameof(Protocol))
						{
							if (ManageConnection)
								Disconnect();
						}
					}
					break;
				case nameof(AutopilotTrustedWifi):
					AutopilotTrustedWifiLabel = this[AutopilotTrustedWifi ? "Label_DoNotTrustWifiNetwork" : "Label_TrustWifiNetwork"];
					break;
			}
		}

		private void OnUpdateCheckCommand() => UpdateCheckEvent.Publish();

		private void OnNavigate(Type obj)
		{
			// When the main view is shown again, the animation is revealed and brought in line
			// with the current state.
			if (obj == GetType())
			{
				AnimationControlEvent.Show();
				UpdateConnectionStatus();
			}
		}

		private void HandleServerSelectedEvent(ServerModel obj)
		{
			// With best-server choice on, the picked server serves only as a country and alarm
			// hint. The selection may become a different server in the same country.
			if (Settings.BestServer)
			{
				SelectBestServer(obj);
			}
			else
			{
				SelectedServer = obj;
			}
		}

		/// <summary>
		/// Reapplies saved settings: labels, quit availability, then firewall, filter and DNS for
		/// the current state. It ends by starting or stopping the autopilot loop.
		/// </summary>
		private void OnSettingsSaved()
		{
			Protocol = $": {ProtocolValue}";
			KillSwitchSetup = Settings.Autopilot;
			MinimizeToSysTray = Settings.MinimizeToSysTray;
			// Quit needs the tray option and a policy that allows quitting. Without a policy,
			// quitting is allowed.
			QuitAvailable = MinimizeToSysTray && (_policy?.AllowQuit ?? true);

			if (ConnectionStatus == ConnectionState.Connected)
			{
				if (Settings.Autopilot)
				{
					KillSwitchDisableUnsecure();
					FilterDisableUnsecureTraffic();
				}
				else
				{
					KillSwitchRestore();
					FilterRestoreTraffic();
				}

				// DNS leak protection is applied only for non-Shadowsocks protocols with the
				// setting on. In every other case, DNS is restored.
				if (ProtocolValue != PeldeToProtocol.Shadowsocks && Settings.DnsLeakPrevention)
				{
					TorsalorServiceController.UpdateDns();
				}
				else
				{
					TorsalorServiceController.RestoreDns();
				}
			}
			else if (ConnectionStatus == ConnectionState.Disconnected)
			{
				KillSwitchRestore();
			}

			ManageAutopilot();
		}

		/// <summary>
		/// Returns true only for a logged-in user with an Active plan. Otherwise it shows the
		/// matching message, with the suspended text for a missing user. It opens the upgrade link
		/// unless the plan is Pending.
		/// </summary>
		private bool CheckPlanStatus()
		{
			if (User != null && User.Status == PlanStatus.Active)
				return true;

			string msg = Resources.Message_Account_Suspended;

			if (User?.Status == PlanStatus.Pending)
				msg = Resources.Message_Account_Pending;

			if (User?.Status == PlanStatus.Incomplete)
				msg = Resources.Message_Account_Incomplete;

			DialogEvent.Publish("PELDETO", msg);

			if (User?.Status != PlanStatus.Pending)
				WebOpenEvent.Publish(Resources.Link_Upgrade);

			return false;
		}

		/// <summary>
		/// Loads the user and plan, the server list and the VPN template in that order, then starts
		/// the background managers and navigates.
		/// </summary>
		private async void OnLogin()
		{
			LoadingEvent.Publish(Resources.Message_Loading);

			Log.Write("Retrieving user information...");

			var userResponse = await Api.UserInformation();
			var planResponse = await Api.PlanInformation();

			if (userResponse.Success)
			{
				Log.Write("Retrieved user information.");

				// If the plan request fails, User is not rebuilt. The check below then uses the
				// previous User, which is null on a first login, so the check fails and the user
				// is logged out.
				if (planResponse.Success)
				{
					User = UserModel.FromApiResult(userResponse.Result, planResponse.Result);

					// The B2B filter is cleared for users who are not B2B.
					if (!User.IsB2B && Settings.FilterB2B)
					{
						Settings.FilterB2B = false;
						Settings.Save();
					}

					_userPlanDateStamp = DateTime.Now;
				}

				if (!CheckPlanStatus())
				{
					LogoutEvent.Publish();
					return;
				}

				UserLoadedEvent.Publish(User);
			}
			else
			{
				// An error response means the session is rejected. No response at all is treated
				// as offline, with OnLogin passed as the retry once the client is online again.
				if (userResponse.HasError)
				{
					Log.Write("Failed to retrieve user information.");
					LogoutEvent.Publish();
					return;
				}
				else
				{
					Log.Write("Failed to retrieve user information, no error response.");
					LoadingEvent.Publish(Resources.Message_OfflineWarning, Events.Get<QuitEvent>());
					OfflineEvent.Publish(OnLogin);
					return;
				}
			}

			var response = await Api.ServerList();
			if (response.Success)
			{
				Log.Write("Loaded servers.");
				AllServers = response.Result.Select(ServerModel.FromServerResponse);
				ServersLoadedEvent.Publish(AllServers);
				BuildServerList();
			}
			else
			{
				LoadingEvent.Publish(Resources.Message_OfflineWarning, Events.Get<QuitEvent>());
				OfflineEvent.Publish(OnLogin);
				return;
			}

			var vpnConfigResponse = await Api.OpenVPNConfig("tcp");
			if (vpnConfigResponse.Success)
			{
				Log.Write("Loaded OpenVPN configuration template.");
				OpenVPNConfig.OpenVPNConfigurationTemplate = vpnConfigResponse.Result.openvpn_config;
			}
			else
			{
				LoadingEvent.Publish(Resources.Message_OfflineWarning, Events.Get<QuitEvent>());
				OfflineEvent.Publish(OnLogin);
				return;
			}

			// Alarm data from an earlier session is dropped. ManagePolicies is async void, so
			// ManageAutopilot and ManageCyberAlarm run before the policy arrives.
			_alarms = null;
			ManagePolicies();
			ManageAutopilot();
			ManageCyberAlarm();

			if (Settings.FirstRun)
			{
				Log.Write("First run, displaying onboarding.");
				Settings.FirstRun = false;
				Settings.Save();
				NavigateEvent.Publish<OnboardingViewModel>();
			}
			else
			{
				Events.Get<SettingsSavedEvent>().Publish();
				NavigateEvent.Publish<MainViewModel>();
				UpdateCheckEvent.Publish(true);
			}
		}

		private void OnLogoutCommand()
		{
			// A result of 0 is the first button, "Yes".
			if (DialogEvent.Publish(Resources.Title_Logout, Resources.Message_LogoutConfirmation, Resources.Button_Yes, Resources.Button_No) == 0)
			{
				LogoutEvent.Publish();
			}
		}

		/// <summary>
		/// Disconnects and clears the selection while Servers is still filled. With User now null,
		/// the three managers publish the no-policy result and stop their threads.
		/// </summary>
		private void OnLoggedOut()
		{
			ManageConnection = false;
			SelectedServer = null;
			Servers.Clear();
			User = null;
			// The next sign-in must see its policy as new, or it would be published as no policy.
			_policy = null;
			ManagePolicies();
			ManageCyberAlarm();
			ManageAutopilot();
		}

		/// <summary>
		/// Nulling the thread fields ends each loop within about a second. Clearing
		/// ManageConnection then disconnects.
		/// </summary>
		private void OnExit()
		{
			_cyberAlarmThread = null;
			_autopilotThread = null;
			_policyThread = null;
			ManageConnection = false;
		}

		private void OnPowerModeChanged(PowerModes obj)
		{
			switch (obj)
			{
				case PowerModes.Suspend:
					// Only a connection that was wanted is remembered, so resume reconnects only
					// in that case.
					if (ManageConnection)
					{
						Log.Write("System is suspending, disconnecting");
						ManageConnection = false;
						_managingConnection = true;
					}
					break;

				case PowerModes.Resume:
					if (_managingConnection)
					{
						Log.Write("System is resuming, reconnecting");
						ManageConnection = true;
					}
					break;
			}
		}
		/// <summary>
		/// In autopilot mode, going offline is shown as Error. In manual mode only the Offline flag
		/// changes, and UpdateConnectionStatus shows the check-connection text.
		/// </summary>
		private void HandleOfflineEvent(Action obj)
		{
			Offline = true;

			if (Settings.Autopilot)
				ConnectionStatus = ConnectionState.Error;
		}
		/// <summary>
		/// Manual mode restores the remembered ManageConnection. Autopilot mode calls
		/// ManageAutopilot, which wakes or restarts the loop and clears an Error state.
		/// </summary>
		private void HandleOnlineEvent()
		{
			Offline = false;

			if (!Settings.Autopilot)
				ManageConnection = _managingConnection;
			else
				ManageAutopilot();
		}
	}
}
