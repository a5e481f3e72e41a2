namespace Torsalor.Windows
{
    using System;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using Torsalor.Clients;
    using Torsalor.Logging;
    using Torsalor.OpenVPN;
    using Torsalor.Service;
    using PeldeTo;
    using Torsalor.Utilities;
    using Torsalor.Windows.Events;
    using Torsalor.Windows.Properties;
    using Torsalor.Windows.Utilities;
    using Microsoft.Win32;
    using Settings = Torsalor.Windows.Properties.Settings;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // ========================================================================================
        // Private Variables
        // ========================================================================================

        private CredentialManager _credentialManager;
        private bool _initialized;
        // ========================================================================================
        // Properties
        // ========================================================================================

        private Settings Settings => Settings.Default;
        private CredentialManager CredentialManager
        {
            // The manager is created on first use, so instances that exit early never create one.
            get => _credentialManager ?? (_credentialManager = new CredentialManager("PeldeTo"));
        }

        internal static Mutex ApplicationMutex { get; private set; }
        internal static int ApplicationMessage { get; private set; }

        /// <summary>
        /// The wParam values posted to a running instance: show its window, or close it.
        /// </summary>
        internal enum Message
        {
            ShowMainWindow = Constants.TorsalorShow,
            Close = Constants.TorsalorClose
        }


        // ========================================================================================
        // Constructors 
        // ========================================================================================
        public App()
        {
            InitializeComponent();

            // Subscribe to OS level events
            SystemEvents.PowerModeChanged += OnPowerModeChanged;

            // Subscribe to API errors and events
            ((ApiClient)TorsalorApiClient.DefaultInstance).ApiError += OnApiError;
            TorsalorApiClient.DefaultInstance.TorsalorError += OnTorsalorError;
            TorsalorApiClient.DefaultInstance.TokenRequested += OnApiTokenRequested;
        }


        // ========================================================================================
        // Methods
        // ========================================================================================
        protected override void OnStartup(StartupEventArgs e)
        {
            // Locate the user configuration directory
            string configRoot = Path.GetDirectoryName(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);

            // Create a unique identifier for the application
            Assembly thisAssemblyInfo = Assembly.GetExecutingAssembly();
            // The same name feeds both the mutex and RegisterWindowMessage, so every instance of
            // this assembly gets the same mutex and the same message id. The Local\ prefix scopes
            // the mutex to the current logon session.
            string assemblyUid = string.Format(CultureInfo.InvariantCulture, @"Local\{{{0}}}{{{1}}}", thisAssemblyInfo.GetType().GUID, thisAssemblyInfo.GetName().Name);

            // Check if the application is running already
            int? appMessage = null;
            // The mutex is requested as initially owned, but ownership is granted only when it did
            // not already exist; alone is false in a second instance.
            ApplicationMutex = new Mutex(true, assemblyUid, out var alone);

            // NOTE: Store win32 window message to handle pipeline communication between instances

            ApplicationMessage = NativeMethods.RegisterWindowMessage(assemblyUid);

            if (!alone) // the mutex object already existed, another instance must be running
            {
                // 0 marks a plain second launch; an "exit" argument later in the loop overwrites
                // it with 1.
                appMessage = 0;
            }

            // Upgrade copies user settings from the previous application version, so it runs before
            // the arguments and the checks below set any of them.
            bool firstRun = Settings.FirstRun;
            if (firstRun)
            {
                try
                {
                    Settings.Upgrade();
                }
                catch (Exception ex)
                {
                    Logger.DefaultInstance.Write("First run: Failed to upgrade settings: " + ex.Message);
                }
            }

            // Parse any given arguments
            foreach (string argument in e.Args)
            {
                var arg = argument.Split('=');
                // Every '/' and '-' is stripped anywhere in the key and the result is lower-cased,
                // so "/LOG", "--log" and "-log" all map to "log".
                var key = arg[0].Replace("/", string.Empty).Replace("-", string.Empty).ToLower();

                switch (key)
                {
                    case @"consumer":
                        Settings.BusinessLogin = false;
                        break;
                    case @"business":
                        Settings.BusinessLogin = true;
                        break;
                    case @"api":
                        // Relative or malformed addresses are ignored and the default BaseUri
                        // stays.
                        if (arg.Length == 2 && Uri.TryCreate(arg[1], UriKind.Absolute, out var apiAddress))
                        {
                            // Ensure that the default instance has the correct endpoint address assigned
                            ((ApiClient)TorsalorApiClient.DefaultInstance).BaseUri = apiAddress;
                        }
                        break;
                    case @"console": // Enable the console window with debugging information
                        if (ConsoleManager.Attach()) Logger.DefaultInstance.ConsoleEnabled = true;
                        break;
                    case @"log":
                        // A value containing '=' splits into more than two parts and is ignored.
                        if (arg.Length == 2)
                        {
                            var value = arg[1].SafeParseBool();
                            Logger.DefaultInstance.Enabled = value;
                            Settings.EnableLogging = value;
                        }
                        break;
                    case @"nolog": // Disable logging permanently
                        Logger.DefaultInstance.Enabled = false;
                        Settings.EnableLogging = false;
                        break;
                    case @"configreset": // Reset the configuration
                        // This runs before the null checks below, so a reset configuration still
                        // gets its collections recreated.
                        Settings.Reset();
                        break;
                    case @"configdir": // Open the configuration directory
                        Process.Start(@"explorer.exe", configRoot);
                        // Clear the mutex reference so that it isn't released on exit
                        ApplicationMutex = null;
                        // Shutdown does not stop OnStartup, so the return is needed to skip the
                        // rest of the startup sequence.
                        Shutdown();
                        return;
                    case @"exit": // Primarily for IPC use for existing running instance
                        // This is set even when no other instance exists, so this instance still
                        // posts the message and shuts down without opening a window.
                        appMessage = 1;
                        break;
                    default:
                        break;
                }
            }

            // Perform checks on settings to ensure all the appropriate values are set

            if (Settings.FavouriteServers == null)
            {
                Settings.FavouriteServers = new StringCollection();
                Settings.Save();
            }

            // This must run before the migration so that AutopilotTrustWifiNetworks is copied from
            // a non-null collection.
            if (!Settings.AutopilotMigrated && Settings.AlwaysSafeTrustWifiNetworks == null)
            {
                Settings.AlwaysSafeTrustWifiNetworks = new StringCollection();
                Settings.Save();
            }

            // 5.0.1.6 - Rename/move the auto-VPN settings to auto-pilot - this is simply a case of copying the values across

            if (!Settings.AutopilotMigrated)
            {
                Settings.Autopilot = Settings.AlwaysSafe;
                Settings.AutopilotTrustCabled = Settings.AlwaysSafeTrustCabled;
                Settings.AutopilotTrustMobile = Settings.AlwaysSafeTrustMobile;
                // Both settings now refer to the same StringCollection instance in memory.
                Settings.AutopilotTrustWifiNetworks = Settings.AlwaysSafeTrustWifiNetworks;
                Settings.AutopilotMigrated = true;
                Settings.Save();
            }

            // 5.0.1.6 - Verify the auto-VPN WiFi trusted networks collection exists

            if (Settings.AutopilotTrustWifiNetworks == null)
            {
                Settings.AutopilotTrustWifiNetworks = new StringCollection();
                Settings.Save();
            }

            // Initialize the logging framework using the default instance - we will replace the log directory with the appropriate application
            // data path from the user's account, and apply the user's logging preference from the configuration settings

            if (!string.IsNullOrEmpty(configRoot))
            {
                Logger.DefaultInstance.Enabled = Settings.EnableLogging;
                Logger.DefaultInstance.LogDirectory = configRoot;
                Logger.DefaultInstance.Write("Startup");
            }

            // Check that the config file is in the correct location
            string ovpnConfigRoot = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "OpenVPN", "Config");
            try
            {
                // Get path from Registry
                using (var hiveKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                // If the key is missing, the default folder next to the executable stays in use.
                using (var baseKey = hiveKey.OpenSubKey(@"SOFTWARE\OpenVPN"))
                {
                    if (baseKey != null)
                    {
                        // A missing config_dir value makes GetValue return null, and ToString then
                        // throws; the catch below keeps the default path.
                        ovpnConfigRoot = baseKey.GetValue("config_dir").ToString();
                    }
                }
                
            }
            catch
            {
                Logger.DefaultInstance.Write("Unable to retrieve OpenVPN configuration file path, using default.");
            }
            OpenVPNConfig.OpenVPNConfigurationFile = Path.Combine(ovpnConfigRoot,"config.ovpn");
            // Check if there is an existing instance running if the correct argument was supplied, then we just exit
            // The user just as well have double clicked the icon which would replicate the same behaviour
            if (appMessage != null)
            {
                // Clear the mutex reference so that we can release it as this instance will exit
                ApplicationMutex = null;

                Logger.DefaultInstance.Write($"AppMessage: {appMessage}");

                // 65535 is HWND_BROADCAST, so every top-level window receives the message and the
                // running instance recognises it by ApplicationMessage; wParam carries 0 for
                // "another launch" or 1 for "exit".
                NativeMethods.PostMessage(new IntPtr(65535), ApplicationMessage, new IntPtr((int)appMessage), IntPtr.Zero);
                Shutdown();
                return;
            }

            // If this is the first run then we need to check to see if it is an upgraded version from the pre-5.0 version of the app.
            // This is important because the tokens that were stored by the old app needed to be migrated to the new secure credentials
            // store, where the keys are only accessible by the operating user.

            if (firstRun)
            {
                try
                {
                    string tokenPath = Path.Combine(Path.GetDirectoryName(thisAssemblyInfo.Location), "Data", "TORSALOR.token");
                    if (File.Exists(tokenPath))
                    {
                        // Pre-5.0 Token is supported and in-use
                        Logger.DefaultInstance.Write("First run: API token file exists");
                        string encryptedToken = File.ReadAllText(tokenPath);
                        var token = Decrypt(encryptedToken);
                        CredentialManager.SaveCredentials("Token", token);

                        File.Delete(tokenPath);
                        // FirstRun is cleared here only when a token file was found; OnExit clears
                        // it anyway, so the migration is tried on one launch only.
                        Settings.FirstRun = false;
                    }
                }
                catch (Exception ex)
                {
                    // A failed decode leaves the old token file on disk and stores no credentials.
                    Logger.DefaultInstance.Write("First run: Failed to recover token from previous version: " + ex.Message);
                }
            }


            // If Start throws, _initialized stays false and OnExit will not try to stop the
            // services.
            TorsalorServiceController.Start(); 
            
            // Indicate that we have reached the main entry point so we know whether or not to try shutting down services on exit
            _initialized = true;

            // After starting the VPN service, show main window
            this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);

        }


        protected override void OnExit(ExitEventArgs e)
        {
            Logger.DefaultInstance.Write("Exit");
            base.OnExit(e);

            // Signal all listeners to the exit event to allow them to close themselves gracefully
            EventAggregator.Instance.Get<ExitEvent>().Publish();

            // Release the first run indicator
            Settings.FirstRun = false;
            Settings.Save();

            // Release the mutex that we currently own
            if (ApplicationMutex != null)
            {
                // ReleaseMutex must run on the thread that acquired the mutex in OnStartup;
                // instances that did not own it set ApplicationMutex to null before reaching here.
                ApplicationMutex.ReleaseMutex();
                ApplicationMutex.Close();
            }

            // If we've initialized the services and windows i.e. we've got past the constructor to the main entry point of the app
            // then we can start shutting down services.  It doesn't matter at this point whether the VPN service is connected or not.
            // This allows us to unsubscribe all services and just stop the VPN service, with force.
            if (_initialized)
            {
                // Unsubscribe everything
                EventAggregator.Instance.UnsubscribeAll();
                
                // Force the VPN to disconnect
                TorsalorDialer.DefaultInstance.ForceDisconnect();
                
                // Restore the firewall to default state and close background services
                TorsalorServiceController.Restore();
                TorsalorServiceController.Stop();
                OpenVPNServiceController.Stop();
            }
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            // System Shutting Down
            Logger.DefaultInstance.Write("Windows session ending");

            // Publish quit event
            EventAggregator.Instance.Get<QuitEvent>().Publish();

            base.OnSessionEnding(e);
        }
    
        private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Only web exceptions are marked handled; any other exception stays unhandled and ends
            // the application.
            if (e.Exception is WebException) // Catch all web exceptions
            {
                // Handle the VPN status web error
                e.Handled = true;

                // Publish the event
                EventAggregator.Instance.Get<WebCloseEvent>().Publish();
            }
        }

        private void OnApiError(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.DefaultInstance.Write("API Exception");
            Logger.DefaultInstance.Write(e.ExceptionObject);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Accessing public function, must handle exceptions")]
        private void OnTorsalorError(object sender, TorsalorErrorEventArgs e)
        {
            // Handle the special case error messages from the API
            switch (e.ErrorCode)
            {
                case "E0001": // Blocked IP
                    Logger.DefaultInstance.Write("API Error (IP address blacklisted)");

                    // Clear token
                    CredentialManager.DeleteCredentials();

                    EventAggregator.Instance.Get<DialogEvent>().Publish("PELDETO", Torsalor.Windows.Properties.Resources.Message_IPBlacklisted, Torsalor.Windows.Properties.Resources.Button_Quit, null);

                    // Just close the application; API errors arrive on pool threads, and Shutdown
                    // must run on the UI thread.
                    Dispatcher.Invoke(() => Shutdown());
                    break;
                default:
                    Logger.DefaultInstance.Write("Unhandled API Error Response");
                    break;
            }

            Logger.DefaultInstance.Write(e.ErrorMessage);
            if (e.Errors != null)
            {
                Logger.DefaultInstance.Write("Additional messages:");
                foreach (string s in e.Errors) 
                    Logger.DefaultInstance.Write(s); 
            }
        }

        private void OnApiTokenRequested(object sender, TokenEventArgs e)
        {
            // The token is null when no credentials are stored.
            e.Token = CredentialManager.GetCredentials()?.Password;
        }

        /// <summary>
        /// Event handler for when the OS goes to hibernate, sleep, or wake up
        /// </summary>
        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            EventAggregator.Instance.Get<PowerModeEvent>().Publish(e.Mode);
        }

        #region Pre-5.0

        /// <summary>
        /// Decodes the value stored by the old version of the app.
        /// The value is reversed; the first 4 and last 4 characters are skipped, the rest is Base64 encoded UTF-8 text.
        /// </summary>
        /// <param name="value">The encoded value</param>
        [Obsolete("Encryption was used in the old 4.x version of the app. This version has been phased out.")]
        private static string Decrypt(string value)
        {
            // Anything shorter than the 4 skipped characters at each end yields null. Exactly 8
            // characters decodes zero chars and returns an empty string.
            if (string.IsNullOrEmpty(value) || value.Length < 8)
            {
                return null;
            }

            char[] chars = value.Reverse().ToArray();
            // For a 20-character value, chars 4 to 15 are decoded: 12 Base64 chars give 9 bytes.
            // Invalid Base64, or a middle length that is not a multiple of 4, throws
            // FormatException, which the first-run catch logs.
            byte[] bytes = Convert.FromBase64CharArray(chars, 4, chars.Length - 8);
            return Encoding.UTF8.GetString(bytes);
        }
        #endregion
    }
}
