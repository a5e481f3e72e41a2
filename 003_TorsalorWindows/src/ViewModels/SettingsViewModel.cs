/*
 * Backs the settings screen. When a SettingsEvent arrives it loads saved options and the current
 * user's Windows Run registry entry, and for limited accounts it fetches bandwidth usage in the
 * background before switching to this view. User, logout and policy events keep the account and
 * policy state current in between. The *Available flags are set by policy and decide which options
 * the save command writes back to Settings and the registry. The registry key, the parsed due date
 * and the culture captured at construction are shared by these handlers.
 */
using Torsalor.Logging;
using Torsalor.Utilities;
using Torsalor.Windows.Events;
using Torsalor.Windows.Models;
using Torsalor.Windows.Mvvm;
using Torsalor.Windows.Properties;
using Torsalor.Windows.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Torsalor.Windows.ViewModels
{
    /// <summary>
    /// Settings view model that reacts to published events and navigates by publishing
    /// NavigateEvent.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {

        private string _version;
        private bool _minimizeToSysTrayAvailable;
        private bool _minimizeToSysTray;
        private bool _startMinimizedAvailable;
        private bool _startMinimized;
        private bool _windowsStartupAvailable;
        private bool _windowsStartup;
        private int _selectedLanguage;
        private bool _accountVisible;
        private string _currentAccount;
        private decimal _dataLimitValue;
        /// <summary>
        /// Remaining data after BandwidthCompleted has scaled it to the same unit as
        /// DataTotalValue.
        /// </summary>
        private int _dataLeftValue;
        private int _dataTotalValue;
        private string _dataTotalExtension;
        private string _expirationDate;
        private string _dueDate;
        private string _plan;
        private bool _limited;
        /// <summary>
        /// Filled by OnUserLoaded through DateTime.TryParse; when parsing fails TryParse leaves it
        /// at default(DateTime).
        /// </summary>
        private DateTime _dueDateValue;

        /// <summary>
        /// Writable handle to the current user's Run key; a value named TORSALOR there is what
        /// counts as "start with Windows".
        /// </summary>
        private readonly RegistryKey _startupKey;
        /// <summary>
        /// Thread culture at construction, the last fallback for date formatting.
        /// </summary>
        private readonly CultureInfo _defaultCulture;

        public DelegateCommand BackCommand { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand SupportCommand { get; }
        public DelegateCommand LogoutCommand { get; }
        public DelegateCommand AccountCommand { get; }
        public DelegateCommand ViewLogCommand { get; }

        #region Properties
        public string Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); }
        }

        public bool MinimizeToSysTrayAvailable
        {
            get { return _minimizeToSysTrayAvailable; }
            set { SetProperty(ref _minimizeToSysTrayAvailable, value); }
        }

        public bool MinimizeToSysTray
        {
            get { return _minimizeToSysTray; }
            set { SetProperty(ref _minimizeToSysTray, value); }
        }

        public bool StartMinimizedAvailable
        {
            get { return _startMinimizedAvailable; }
            set { SetProperty(ref _startMinimizedAvailable, value); }
        }

        public bool StartMinimized
        {
            get { return _startMinimized; }
            set { SetProperty(ref _startMinimized, value); }
        }

        public bool WindowsStartupAvailable
        {
            get { return _windowsStartupAvailable; }
            set { SetProperty(ref _windowsStartupAvailable, value); }
        }

        public bool WindowsStartup
        {
            get { return _windowsStartup; }
            set { SetProperty(ref _windowsStartup, value); }
        }

        /// <summary>
        /// Rebuilt by LoadSettings; SelectedLanguage indexes this list and is also stored as
        /// Settings.Language, which elsewhere is cast to TorsalorLanguage.
        /// </summary>
        public ObservableCollection<string> Languages { get; }

        public int SelectedLanguage
        {
            get { return _selectedLanguage; }
            set { SetProperty(ref _selectedLanguage, value); }
        }

        public bool AccountVisible
        {
            get { return _accountVisible; }
            set { SetProperty(ref _accountVisible, value); }
        }

        public string CurrentAccount
        {
            get { return _currentAccount; }
            set { SetProperty(ref _currentAccount, value); }
        }

        /// <summary>
        /// Percentage of the data allowance used, set by BandwidthCompleted and reset to 0 on
        /// logout.
        /// </summary>
        public decimal DataLimitValue
        {
            get { return _dataLimitValue; }
            set { SetProperty(ref _dataLimitValue, value); }
        }

        public int DataLeftValue
        {
            get { return _dataLeftValue; }
            set { SetProperty(ref _dataLeftValue, value); }
        }

        public int DataTotalValue
        {
            get { return _dataTotalValue; }
            set { SetProperty(ref _dataTotalValue, value); }
        }

        public string DataTotalExtension
        {
            get { return _dataTotalExtension; }
            set { SetProperty(ref _dataTotalExtension, value); }
        }

        public string ExpirationDate
        {
            get { return _expirationDate; }
            set { SetProperty(ref _expirationDate, value); }
        }

        public string DueDate
        {
            get { return _dueDate; }
            set { SetProperty(ref _dueDate, value); }
        }

        public string Plan
        {
            get { return _plan; }
            set { SetProperty(ref _plan, value); }
        }

        /// <summary>
        /// True for accounts that are not unlimited; OnSettings only requests bandwidth when this
        /// is set.
        /// </summary>
        public bool Limited
        {
            get { return _limited; }
            set { SetProperty(ref _limited, value); }
        }
        #endregion

        #region Events
        /// <summary>
        /// Event instances are resolved once in the constructor and reused by the handlers.
        /// </summary>
        private SettingsSavedEvent SettingsSavedEvent { get; }

        private DialogEvent DialogEvent { get; }

        private LogoutEvent LogoutEvent { get; }

        private NavigateEvent NavigateEvent { get; }

        private LanguageChangedEvent LanguageChangedEvent { get; }
        #endregion
        #region Constructor
        public SettingsViewModel()
        {
            Languages = new ObservableCollection<string>();

            SaveCommand = new DelegateCommand(OnSaveCommand);
            SupportCommand = new DelegateCommand(OnSupportCommand);
            LogoutCommand = new DelegateCommand(OnLogoutCommand);
            // Opens the account panel; Back and Save close it before doing anything else.
            AccountCommand = new DelegateCommand(() => AccountVisible = true);
            ViewLogCommand = new DelegateCommand(OnViewLogCommand);
            BackCommand = new DelegateCommand(() =>
            {
                // With the account panel open, Back only closes the panel and stays on settings.
                if (AccountVisible)
                {
                    AccountVisible = false;
                    return;
                }

                Events.Get<NavigateEvent>().Publish<MainViewModel>();
            });

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            Version = $"{version.Major}.{version.Minor}.{version.Build} ({version.Revision})";

            // All options start editable; OnPolicyUpdate can lock them.
            WindowsStartupAvailable = true;
            MinimizeToSysTrayAvailable = true;
            StartMinimizedAvailable = true;

            SettingsSavedEvent = Events.Get<SettingsSavedEvent>();
            DialogEvent = Events.Get<DialogEvent>();
            LogoutEvent = Events.Get<LogoutEvent>();
            NavigateEvent = Events.Get<NavigateEvent>();
            LanguageChangedEvent = Events.Get<LanguageChangedEvent>();

            _startupKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

            // These handlers keep state current while the view is hidden; OnSettings is what opens
            // it.
            LogoutEvent.Subscribe(OnLogout);
            Events.Get<SettingsEvent>().Subscribe(OnSettings);
            Events.Get<UserLoadedEvent>().Subscribe(OnUserLoaded);
            Events.Get<PolicyUpdateEvent>().Subscribe(OnPolicyUpdate);

            _defaultCulture = Thread.CurrentThread.CurrentCulture;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Continuation of Api.Bandwidth(); the display values are only updated when the response
        /// succeeded.
        /// </summary>
        private void BandwidthCompleted(System.Threading.Tasks.Task<Torsalor.Clients.ClientResponse<Torsalor.Models.BandwidthResponse, Torsalor.Models.ErrorResponse>> task)
        {
            var result = task.Result;
            if (result.Success)
            {
                var details = result.Result;
                var bytesUsed = details.bytes_used;
                var bytesLeft = details.bytes_left;
                var bytesTotal = details.bytes_total;
                // Bytes used divided by bytes total, scaled to a percentage.
                DataLimitValue = (bytesUsed / bytesTotal) * 100;

                var ext = new[] { "B", "KB", "MB", "GB", "TB" };
                int order = 0;
                // Left and total are divided together so they share one unit. For 5,368,709,120
                // total bytes the loop runs three times, giving 5 and "GB". Exactly 1024 bytes
                // stays "1024 B" because the test is strictly greater, and TB is the largest unit.
                while (bytesTotal > 1024 && order < ext.Length - 1)
                {
                    bytesLeft /= 1024;
                    bytesTotal /= 1024;
                    order++;
                }

                DataLeftValue = (int)Math.Round(bytesLeft, 0);
                DataTotalValue = (int)Math.Round(bytesTotal, 0);
                DataTotalExtension = ext[order];

                // Applies the saved language's culture to the thread running this continuation, so
                // the date text below matches it. A failure is logged and formatting continues.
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
                        Log.Write($"Set culture ({culture.Name}) failed: {ex}", "settings");
                    }
                }

                // The expiration text changes only when the date parses; otherwise the previous
                // text stays.
                if (DateTime.TryParse(details.radius_expiration_date, out var date))
                {
                    ExpirationDate = FormatDateString(this["Message_ExpirationDate"], date, culture);
                }

                // Called without a culture, so FormatDateString derives it again from
                // Settings.Language.
                UpdateDueDate();
            }
        }

        /// <summary>
        /// Navigation happens at once; the bandwidth figures arrive later through
        /// BandwidthCompleted.
        /// </summary>
        private void OnSettings()
        {
            LoadSettings();
            if (Limited)
            {
                Api.Bandwidth().ContinueWith(BandwidthCompleted);
            }

            AccountVisible = false;
            NavigateEvent.Publish<SettingsViewModel>();
        }

        /// <summary>
        /// While the account panel is open, Save acts as close and persists nothing.
        /// </summary>
        private void OnSaveCommand()
        {
            if (AccountVisible)
            {
                AccountVisible = false;
                return;
            }

            // Options locked by policy are skipped, so values that OnPolicyUpdate forced are not
            // overwritten.
            if (MinimizeToSysTrayAvailable)
            {
                Settings.MinimizeToSysTray = MinimizeToSysTray;
            }

            if (StartMinimizedAvailable)
            {
                Settings.StartMinimized = StartMinimized;
            }

            if (WindowsStartupAvailable)
            {
                if (WindowsStartup)
                {
                    // Stores the executable path. DeleteValue with false does not throw when the
                    // value is absent.
                    _startupKey.SetValue("TORSALOR", Assembly.GetExecutingAssembly().Location);
                }
                else
                {
                    _startupKey.DeleteValue("TORSALOR", false);
                }
            }

            if (Settings.Language != SelectedLanguage)
            {
                Settings.Language = SelectedLanguage;
            }

            // Settings are persisted before listeners are told and before returning to the main
            // view.
            Settings.Save();
            SettingsSavedEvent.Publish();
            NavigateEvent.Publish<MainViewModel>();
        }

        private void OnSupportCommand()
        {
            try
            {
                var body = Resources.Email_Support_Version + ": " + Version + Environment.NewLine;
                body += Resources.Email_Support_Account + ": " + CurrentAccount + Environment.NewLine;
                body += Resources.Email_Support_Describe + ":";

                // The body is URL-encoded, and '+' is turned into %20 so spaces show as spaces in
                // the mail client.
                Process.Start("mailto:" + Constants.SupportEmail + "?subject=" + this["Email_Support_Subject"] + "&body=" + body.UrlEncode().Replace("+", "%20"));
            }
            catch (Exception ex)
            {
                Log.Write("Send support e-mail failed: " + ex.Message, "settings");
            }
        }

        private void OnLogoutCommand()
        {
            // The result 0 is taken as confirmation; Yes is passed as the first button.
            if ((int)DialogEvent.Publish(Resources.Title_Logout, Resources.Message_LogoutConfirmation, Resources.Button_Yes, Resources.Button_No) == 0)
            {
                Settings.Save();
                SettingsSavedEvent.Publish();
                LogoutEvent.Publish();
            }
        }

        private void OnViewLogCommand()
        {
            // Does nothing when the log directory does not exist.
            var path = Logger.DefaultInstance.LogDirectory;
            if (Directory.Exists(path))
            {
                Process.Start("explorer.exe", path);
            }
        }

        /// <summary>
        /// Leaves Limited true, so the next visit to settings requests bandwidth again.
        /// </summary>
        private void OnLogout()
        {
            DataLimitValue = 0;
            CurrentAccount = string.Empty;
            Limited = true;
        }

        private void OnUserLoaded(UserModel obj)
        {
            CurrentAccount = obj.Email;
            Limited = !obj.IsUnlimited;
            Plan = obj.Plan;
            // Parses straight into _dueDateValue; the due-date text is only refreshed on success.
            if (DateTime.TryParse(obj.DueDate, out _dueDateValue))
            {
                UpdateDueDate();
            }
        }

        /// <summary>
        /// A policy that forces an option locks its toggle and sets its value. The minimize-to-tray
        /// toggle stays editable when no policy applies or quitting is allowed, and is forced on
        /// when quitting is not allowed. The Run entry is written here at once, not on Save.
        /// </summary>
        private void OnPolicyUpdate(Policy policy)
        {
            WindowsStartupAvailable = !policy.SystemStartup;
            MinimizeToSysTrayAvailable = !policy.ApplyPolicy || policy.AllowQuit;
            StartMinimizedAvailable = !policy.StartMinimized;
            if (policy.SystemStartup)
            {
                _startupKey.SetValue("TORSALOR", Assembly.GetExecutingAssembly().Location);
                WindowsStartup = true;
            }

            if (policy.StartMinimized)
            {
                StartMinimized = true;
            }

            if (!policy.AllowQuit)
            {
                MinimizeToSysTray = true;
            }
        }

        /// <summary>
        /// The list is cleared first so repeated visits do not duplicate languages. WindowsStartup
        /// is read from the registry, not from Settings.
        /// </summary>
        private void LoadSettings()
        {
            MinimizeToSysTray = Settings.MinimizeToSysTray;
            StartMinimized = Settings.StartMinimized;
            WindowsStartup = _startupKey.GetValue("TORSALOR") != null;
            Languages.Clear();
            EnumerableUtilities.ForEachEnum<TorsalorLanguage>(l =>
            {
                Languages.Add(l.ToLocalizedString());
            });

            SelectedLanguage = Settings.Language;
        }

        /// <summary>
        /// The culture comes from the argument, then the saved language, then _defaultCulture. Day
        /// 5 of March formats as "5 March, " followed by the four-digit year, which is inserted
        /// into the localized message.
        /// </summary>
        private string FormatDateString(string message, DateTime date, CultureInfo culture)
        {
            culture = culture ?? ((TorsalorLanguage)Settings.Language).ToCulture() ?? _defaultCulture;
            return string.Format(message, date.ToString("d MMMM, yyyy", culture));
        }

        /// <summary>
        /// Without an argument the date is formatted in the saved language's culture.
        /// </summary>
        private void UpdateDueDate(CultureInfo culture = null)
        {
            DueDate = FormatDateString(this["Message_AccountExpirationDate"], _dueDateValue, culture);
        }
        #endregion

    }
}
