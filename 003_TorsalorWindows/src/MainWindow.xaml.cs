/*
 * Hosts the application's pages in one content frame, owns the tray icon and its context menu, and
 * reacts to events from the shared event aggregator. The constructor sets up the tray icon and
 * culture, subscribes every handler, builds the page list, then either starts a silent sign-in or
 * publishes LoggedInEvent at once when stored credentials exist, and hooks window messages.
 * Animation events fill a queue of GIF resource names; a control event or each finished GIF plays
 * the next one. An offline event starts a thread that polls the version endpoint until it answers,
 * then an online event runs a stored action. Update checks try the self-updater channel first,
 * then fall back to a browser download.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Torsalor.Clients;
using Torsalor.Logging;
using Torsalor.Models;
using Torsalor.Utilities;
using Torsalor.Windows.Events;
using Torsalor.Windows.Models;
using Torsalor.Windows.Pages;
using Torsalor.Windows.Properties;
using Torsalor.Windows.Utilities;
using Torsalor.Windows.ViewModels;
using Microsoft.Identity.Client;
using XamlAnimatedGif;
using Logger = Torsalor.Logging.Logger;
using FontStyle = System.Drawing.FontStyle;
using WindowState = System.Windows.WindowState;

namespace Torsalor.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Variables

        /// <summary>
        /// Captured at construction and used as the fallback when the saved language maps to no
        /// culture.
        /// </summary>
        private readonly CultureInfo _defaultCulture;
        /// <summary>
        /// Pages are created once and reused, so NavigateTo only swaps frame content and each page
        /// keeps its state between visits.
        /// </summary>
        private readonly List<BasePage> _pages;
        private readonly System.Windows.Forms.NotifyIcon _notifyIcon;
        /// <summary>
        /// Both menu items are recreated by InitWindow and kept in fields so login, logout and
        /// policy handlers can toggle Enabled.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem _settingsItem;
        private System.Windows.Forms.ToolStripMenuItem _quitItem;
        /// <summary>
        /// Non-null while a polling thread runs; OnOffline uses it to refuse a second thread, and
        /// setting it to null ends the polling loop.
        /// </summary>
        private Thread _offlineStatusThread;
        /// <summary>
        /// Action to run once the connection is back; OnOnline clears it before invoking, so it
        /// runs at most once.
        /// </summary>
        private Action _offlineStatusAction;
        private CredentialManager _credentialManager;

        #endregion

        #region Properties

        private WebWindow WebWindow { get; }

        private DialogWindow DialogWindow { get; }

        private Properties.Settings Settings =>
            Torsalor.Windows.Properties.Settings.Default;

        private EventAggregator Events =>
            EventAggregator.Instance;

        private TorsalorApiClient Api =>
            TorsalorApiClient.DefaultInstance;

        /// <summary>
        /// Created lazily on first access and cached afterwards.
        /// </summary>
        internal CredentialManager CredentialManager =>
            _credentialManager ?? (_credentialManager = new CredentialManager("PeldeTo"));

        /// <summary>
        /// Pending animations, each paired with whether it should repeat forever.
        /// </summary>
        public Queue<Tuple<string, bool>> AnimationQueue
        {
            get;
        }

        public bool AnimationPlaying
        {
            get;
            set;
        }

        public bool AnimationLoop
        {
            get;
            set;
        }

        public string AnimationName
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the last queued item, or the current animation when the queue is empty; with
        /// queue [intro, idle] this returns idle.
        /// </summary>
        public string LastAnimation =>
            AnimationQueue.ToArray().LastOrDefault()?.Item1 ?? AnimationName;

        #endregion

        #region Constructors

        public MainWindow()
        {
            // Must be read before ApplyLanguageSettings changes the thread culture below.
            _defaultCulture = Thread.CurrentThread.CurrentCulture;
            _notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = Properties.Resources.IconRed,
                Visible = true
            };
            _notifyIcon.DoubleClick += (s, e) =>
            {
                OnOpen();
            };
            InitializeComponent();
            // Set after InitializeComponent because Title comes from the XAML.
            _notifyIcon.Text = Title;

            // The completion handler drives the queue: every finished GIF triggers NextAnimation.
            AnimationBehavior.AddAnimationCompletedHandler(
                TorsalorAnimationView,
                AnimationEnd);

            MicrosoftAuthorizationManager.DefaultWindow = this;
            AnimationQueue = new Queue<Tuple<string, bool>>();
            // ApplyLanguageSettings builds the tray menu itself when it changes the culture, so
            // InitWindow runs here only when it did not; either way the menu exists before the
            // handlers below touch _settingsItem. _pages is still null here, so only the window's
            // bindings are refreshed.
            if (!ApplyLanguageSettings())
            {
                InitWindow();
            }

            WebWindow = new WebWindow();
            DialogWindow = new DialogWindow();
            // Subscriptions must come before the login step, which publishes LoggedInEvent and
            // relies on OnLoggedIn enabling the Settings item.
            Events.Get<NavigateEvent>().Subscribe(OnNavigate);
            Events.Get<UpdateCheckEvent>().Subscribe(OnUpdateCheck);
            Events.Get<DialogEvent>().Subscribe(OnDialog);
            Events.Get<NotificationEvent>().Subscribe(OnNotification);
            Events.Get<PolicyUpdateEvent>().Subscribe(OnPolicyUpdate);
            Events.Get<AnimationQueryEvent>().Subscribe(OnAnimationQuery);
            Events.Get<AnimationEvent>().Subscribe(OnAnimation);
            Events.Get<AnimationControlEvent>().Subscribe(OnAnimationControl);
            Events.Get<WebOpenEvent>().Subscribe(OnWebOpen);
            Events.Get<WebCloseEvent>().Subscribe(OnWebClose);
            Events.Get<SettingsSavedEvent>().Subscribe(OnSettingsSaved);
            Events.Get<OfflineEvent>().Subscribe(OnOffline);
            Events.Get<OnlineEvent>().Subscribe(OnOnline);
            Events.Get<DisconnectedEvent>().Subscribe(() => _notifyIcon.Icon = Properties.Resources.IconRed);
            Events.Get<ConnectedEvent>().Subscribe(() => _notifyIcon.Icon = Properties.Resources.IconGreen);
            Events.Get<LogoutEvent>().Subscribe(OnLogout);
            Events.Get<LoggedInEvent>().Subscribe(OnLoggedIn);
            Events.Get<CloseEvent>().Subscribe(OnClose);
            Events.Get<QuitEvent>().Subscribe(OnQuit);

            _pages = new List<BasePage>
            {
                new LoginPage(),
                new ResetPasswordPage(),
                new MainPage(),
                new SettingsPage(),
                new AdvancedSettingsPage(),
                new LoadingPage(),
                new SmartSafePage(),
                new TrustWifiPage(),
                new OnboardingPage(),
                new CyberAlarmPage(),
                new ServerSelectionPage()
            };

            // With stored credentials the silent sign-in is skipped entirely.
            if (CredentialManager.GetCredentials() == null)
            {
                Logger.DefaultInstance.Write("No credentials, login.");
                PerformLogin();
            }
            else
            {
                Logger.DefaultInstance.Write("Credentials found, logging in.");
                // login directly, checking remote connection in backend can take
                // a lot of time and freezes the UI
                Events.Get<LoggedInEvent>().Publish();
            }

            // EnsureHandle creates the native handle without showing the window, so the hook
            // receives app messages even when starting hidden in the tray.
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).EnsureHandle());
            source?.AddHook(HandleMessages);
            // Starting minimized either hides the window to the tray only or minimizes it to the
            // taskbar.
            if (Settings.StartMinimized)
            {
                if (Settings.MinimizeToSysTray)
                {
                    Visibility = Visibility.Hidden;
                }
                else
                {
                    WindowState = WindowState.Minimized;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows a loading message, tries a silent sign-in, and exchanges the ID token with the API
        /// for a token stored under "Token". If there is no cached account or the API call fails,
        /// it falls through to the login page and disables the Settings menu item.
        /// </summary>
        private async void PerformLogin()
        {
            Events.Get<LoadingEvent>().Publish(Properties.Resources.Message_LoggingIn, Events.Get<QuitEvent>());
            var result = await MicrosoftAuthorizationManager.AuthenticateSilent();
            if (result != null)
            {
                var idToken = result.IdToken;
                var response = await Api.AuthMicrosoft(idToken);
                if (response.Success)
                {
                    var credentialManager = new CredentialManager("PeldeTo");
                    credentialManager.SaveCredentials("Token", response.Result.token);
                    Events.Get<LoggedInEvent>().Publish();
                    return;
                }
            }

            NavigateTo<LoginViewModel>();
            _settingsItem.Enabled = false;
        }

        /// <summary>
        /// Rebuilds the tray menu in the existing strip after clearing it, so calling it again
        /// after a language change replaces every item with newly localized text.
        /// </summary>
        private void InitWindow()
        {
            var contextMenu = _notifyIcon.ContextMenuStrip
                              ?? new System.Windows.Forms.ContextMenuStrip();
            contextMenu.Items.Clear();

            // Keeps the Quit item's enabled state across rebuilds; on the first build there is no
            // item yet, so Quit starts enabled.
            var allowQuit = _quitItem?.Enabled ?? true;

            var bold = new Font(contextMenu.Font, System.Drawing.FontStyle.Bold);

            _settingsItem = new System.Windows.Forms.ToolStripMenuItem(
                Properties.Resources.Context_Settings,
                null,
                (s, e) =>
                {
                    OnOpen();
                    Events.Get<SettingsEvent>().Publish();
                });
            _quitItem = new System.Windows.Forms.ToolStripMenuItem(
                Properties.Resources.Context_Quit,
                null,
                (s, e) =>
                {
                    Events.Get<QuitEvent>().Publish();
                })
            {
                Enabled = allowQuit
            };

            contextMenu.Items.Add(
                new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.Context_Open, null, (s, e) =>
                {
                    OnOpen();
                })
                {
                    Font = bold
                });
            contextMenu.Items.Add(_settingsItem);
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            contextMenu.Items.Add(
                new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.Context_FAQSupport, null, (s, e) =>
                {
                    Events.Get<WebOpenEvent>().Publish(Properties.Resources.Link_FAQ, true);
                }));
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            contextMenu.Items.Add(
                new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.Context_UpdateCheck, null, (s, e) =>
                {
                    OnUpdateCheck(false);
                }));
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            contextMenu.Items.Add(_quitItem);

            _notifyIcon.ContextMenuStrip = contextMenu;
        }

        /// <summary>
        /// Returns true only when the culture actually changed; then explicit bindings are
        /// refreshed, the menu rebuilt and LanguageChangedEvent published. A failure to set the
        /// culture is logged and the refresh still runs.
        /// </summary>
        private bool ApplyLanguageSettings()
        {
            var language = (TorsalorLanguage) Properties.Settings.Default.Language;
            var culture = language.ToCulture() ?? _defaultCulture;
            if (Thread.CurrentThread.CurrentCulture == culture)
            {
                return false;
            }

            try
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (Exception ex)
            {
                Logger.DefaultInstance.Write($"Set culture ({culture.Name}) failed: {ex}");
            }

            this.UpdateExplicitBindings();
            _pages?.ForEach(p => p.UpdateExplicitBindings());

            InitWindow();
            Events.Get<LanguageChangedEvent>().Publish();
            return true;
        }

        /// <summary>
        /// Waits 3 s, then probes the version endpoint every 3 s until it succeeds or
        /// _offlineStatusThread is cleared by OnClosing. OnlineEvent is published only on success,
        /// and the field is reset so a later OfflineEvent can start a new poll.
        /// </summary>
        private async void OfflineStatusThread()
        {
            Thread.Sleep(3000);
            var validConnection = (await Api.AppVersion("win")).Success;
            while (!validConnection && _offlineStatusThread != null)
            {
                validConnection = (await Api.AppVersion("win")).Success;
                Thread.Sleep(3000);
            }

            if (validConnection)
            {
                Events.Get<OnlineEvent>().Publish();
            }
            _offlineStatusThread = null;
        }
        
        /// <summary>
        /// Returns true whenever the server version is newer, whatever the user answers, so the
        /// caller neither tries the next channel nor shows the no-updates dialog. It returns false
        /// when the precondition fails, the request fails, the version is malformed or it is not
        /// newer.
        /// </summary>
        private async Task<bool> UpdateCheck(
            string key,
            Action<string> onUpdate,
            Func<bool> canUpdate = null)
        {
            if (canUpdate != null && !canUpdate())
            {
                return false;
            }

            var response = await Api.AppVersion(key);
            if (!response.Success)
            {
                return false;
            }

            var data = response.Result;
            var buildVersion = data.version;
            // Non-numeric segments are dropped, so "2.x.1" yields [2, 1] and is rejected by the
            // length check; "2.4.1" with build "37" yields 2.4.1.37.
            var parts = buildVersion?.Split('.').Select(c => c.TryParseInt()).Where(c => c.HasValue).Select(c => c.Value).ToArray();
            var buildNumber = data.build.TryParseInt();
            if (parts != null
                && parts.Length == 3
                && buildNumber.HasValue)
            {
                var serverVersion = new Version(parts[0], parts[1], parts[2], buildNumber.Value);
                // All four components are compared, so a newer build number alone counts as an
                // update.
                if (Assembly.GetExecutingAssembly().GetName().Version < serverVersion)
                {
                    var result = Events.Get<DialogEvent>().Publish(
                        Properties.Resources.Title_Updates,
                        string.Format(Properties.Resources.Message_DownloadUpdate, serverVersion),
                        Properties.Resources.Button_Yes,
                        Properties.Resources.Button_No);
                    if (result == DialogModelResult.Primary)
                    {
                        onUpdate(data.url);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The updater is expected beside the executable; when the location has no directory, the
        /// bare file name is used.
        /// </summary>
        private string GetUpdaterPath() => Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
            "TorsalorUpdater.exe");

        /// <summary>
        /// Returns silently if the updater is missing or the URL is not absolute. It also returns
        /// if the URL contains whitespace, control characters or quotes, which would break the
        /// unquoted, space-separated argument string. The app shuts down only when the elevated
        /// process reports it started.
        /// </summary>
        public void UpdateAutomatically(string url)
        {
            var updaterPath = GetUpdaterPath();
            if (!File.Exists(updaterPath))
            {
                return;
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out var updateUri))
            {
                return;
            }

            var updateUrl = updateUri.AbsoluteUri;
            if (updateUrl.Any(c => char.IsWhiteSpace(c) || char.IsControl(c) || c == '"'))
            {
                return;
            }

            var args = $"-updateUrl={updateUrl} " +
                       $"-exeName={Process.GetCurrentProcess().ProcessName} " +
                       "-localFile=Update.tmp";
            if (ProcessUtilities.RunAsAdministrator(updaterPath, args))
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Matches a page when the requested type equals or derives from the runtime type of its
        /// model. The animation view is hidden on every call, even when no page matches.
        /// </summary>
        private void NavigateTo(Type viewModelType)
        {
            var page = _pages.FirstOrDefault(p => p.Model != null && p.Model.GetType().IsAssignableFrom(viewModelType));

            TorsalorAnimationView.Opacity = 0;
            if (page != null)
            {
                ContentFrame.Content = page;
            }
        }

        /// <summary>
        /// Matches the first page whose model is TViewModel or a subclass of it.
        /// </summary>
        private void NavigateTo<TViewModel>()
            where TViewModel : ViewModelBase
        {
            var page = _pages.FirstOrDefault(p => p.Model is TViewModel);

            TorsalorAnimationView.Opacity = 0;
            if (page != null)
            {
                ContentFrame.Content = page;
            }
        }

        /// <summary>
        /// The name maps to an embedded GIF; a missing resource is ignored. A looping GIF repeats
        /// forever, so its completion never fires; a single run completes and lets the queue
        /// advance.
        /// </summary>
        private void LoadAnimation(string animationName, bool loop)
        {
            if (string.IsNullOrEmpty(animationName))
            {
                return;
            }

            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                var data = assembly.GetManifestResourceStream($"Torsalor.Windows.Assets.Animations.{animationName}.gif");
                if (data == null)
                {
                    return;
                }

                AnimationBehavior.SetRepeatBehavior(TorsalorAnimationView, loop ? RepeatBehavior.Forever : new RepeatBehavior(1));
                AnimationBehavior.SetSourceStream(TorsalorAnimationView, data);
            }
            catch (Exception)
            {
                Logger.DefaultInstance.Write($"Failed to load animation '{animationName}'", "lottie");
            }
        }

        /// <summary>
        /// With an empty queue, AnimationPlaying stays true while looping because the last GIF
        /// repeats forever. Loading is marshalled to the UI thread because the calls can come from
        /// other threads.
        /// </summary>
        private void NextAnimation()
        {
            if (AnimationQueue.Count == 0)
            {
                if (!AnimationLoop)
                {
                    AnimationPlaying = false;
                }
                return;
            }
            AnimationPlaying = true;

            var animationQueueItem = AnimationQueue.Dequeue();
            if (Dispatcher.CheckAccess())
            {
                LoadAnimation(animationQueueItem.Item1, animationQueueItem.Item2);
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    LoadAnimation(animationQueueItem.Item1, animationQueueItem.Item2);
                });
            }
            // Recorded even if the resource failed to load.
            AnimationName = animationQueueItem.Item1;
        }

        /// <summary>
        /// Only the app's own registered message is processed, and wParam selects the action.
        /// Setting Topmost on and back brings the window to the front without leaving it topmost.
        /// Returning zero without setting handled leaves the message to other hooks.
        /// </summary>
        private IntPtr HandleMessages(IntPtr handle, int message, IntPtr wParameter, IntPtr lParameter, ref bool handled)
        {
            if (message != App.ApplicationMessage)
            {
                return IntPtr.Zero;
            }

            // handle we got from our own app, handle messages we got
            var msgNo = wParameter.ToInt32();
            if (msgNo == (int)App.Message.ShowMainWindow)
            {
                Show();
                WindowState = WindowState.Normal;
                var topmost = Topmost;
                Topmost = true;
                Topmost = topmost;
            }
            else if (msgNo == (int)App.Message.Close)
            {
                Application.Current.Shutdown();
            }

            return IntPtr.Zero;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Clearing the field stops the polling loop, and disposing the tray icon removes it from
        /// the notification area before QuitEvent shuts the app down.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            _offlineStatusThread = null;
            _notifyIcon.Dispose();
            Events.Get<QuitEvent>().Publish();
            base.OnClosing(e);
        }

        /// <summary>
        /// Lets the user drag the window by clicking anywhere on its background.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void AnimationEnd(object sender, RoutedEventArgs e)
        {
            NextAnimation();
        }

        private void OnAnimationQuery(AnimationDetailsModel obj)
        {
            obj.Playing = AnimationPlaying;
            obj.PlayingLoop = AnimationLoop;
            obj.LastAnimationName = LastAnimation;
        }

        /// <summary>
        /// Only the last item of a looping batch repeats: [a, b, c] with Loop true enqueues (a,
        /// false), (b, false), (c, true). Enqueuing does not start playback; a Play control or the
        /// end of the current GIF does. AnimationLoop reflects the latest batch.
        /// </summary>
        private void OnAnimation(AnimationModel obj)
        {
            Logger.DefaultInstance.Write($"Enqueue: {string.Join(" -> ", obj.Animations)}", "lottie");

            AnimationLoop = obj.Loop;
            for (var a = 0; a < obj.Animations.Count; a++)
            {
                AnimationQueue.Enqueue(new Tuple<string, bool>(obj.Animations[a], obj.Loop && a == obj.Animations.Count - 1));
            }
        }

        /// <summary>
        /// Show only toggles opacity; a Play value of false does nothing.
        /// </summary>
        private void OnAnimationControl(AnimationControlModel obj)
        {
            if (obj.Show != null)
            {
                TorsalorAnimationView.Opacity = obj.Show.Value ? 1 : 0;
            }

            if (obj.Play != null)
            {
                if (obj.Play.Value)
                {
                    NextAnimation();
                }
            }
        }

        /// <summary>
        /// Restores the window from the tray or taskbar and gives it focus.
        /// </summary>
        private void OnOpen()
        {
            ShowInTaskbar = true;
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>
        /// The self-updater channel is tried only when the updater exists; otherwise, or when it
        /// reports no update, the download channel opens the URL in the browser. The no-updates
        /// dialog is shown only when silent is false, as from the tray menu.
        /// </summary>
        private async void OnUpdateCheck(bool silent = false)
        {
            var success = await UpdateCheck(
                "win-auto",
                UpdateAutomatically,
                () => File.Exists(GetUpdaterPath()));
            if (!success)
            {
                success = await UpdateCheck(
                    "win",
                    url => Events.Get<WebOpenEvent>().Publish(url, true));
            }

            if (!success && !silent)
            {
                Events.Get<DialogEvent>().Publish(
                    Properties.Resources.Title_Updates,
                    Properties.Resources.Message_NoUpdates,
                    null,
                    null);
            }
        }

        private void OnNavigate(Type obj)
        {
            NavigateTo(obj);
        }

        /// <summary>
        /// A request is ignored while the dialog is already open. Otherwise the dialog is centred
        /// on this window, and ShowDialog blocks this call until it closes.
        /// </summary>
        private void OnDialog(DialogModel obj)
        {
            if (!DialogWindow.IsVisible)
            {
                DialogWindow.Owner = this;
                DialogWindow.Left = Left + (Width - DialogWindow.ActualWidth) / 2;
                DialogWindow.Top = Top + (Height - DialogWindow.ActualHeight) / 2;
                DialogWindow.ShowDialog();
            }
        }

        /// <summary>
        /// The balloon is requested with a 5000 ms timeout.
        /// </summary>
        private void OnNotification(NotificationModel obj)
        {
            _notifyIcon.ShowBalloonTip(
                5000,
                obj.Title,
                obj.Message,
                System.Windows.Forms.ToolTipIcon.Info
            );
        }

        /// <summary>
        /// Quit stays enabled unless a policy is applied and forbids quitting: ApplyPolicy true
        /// with AllowQuit false disables it.
        /// </summary>
        private void OnPolicyUpdate(Policy policy)
        {
            _quitItem.Enabled = !policy.ApplyPolicy || policy.AllowQuit;
        }

        /// <summary>
        /// Invalid URLs are dropped. Otherwise the URL opens through the shell in the default
        /// browser, or in the reused WebWindow, sized to its maximum and centred on this window.
        /// </summary>
        private void OnWebOpen(WebOpenModel obj)
        {
            if (!obj.Url.IsValidUri())
            {
                return;
            }

            Logger.DefaultInstance.Write($"WebOpen: Browser={obj.LaunchBrowser} Url={obj.Url}");
            if (obj.LaunchBrowser)
            {
                Process.Start(obj.Url);
            }
            else
            {
                // inside app
                WebWindow.Owner = this;
                WebWindow.Width = WebWindow.MaxWidth;
                WebWindow.Height = WebWindow.MaxHeight;
                WebWindow.Left = Left + (Width - WebWindow.ActualWidth) / 2;
                WebWindow.Top = Top + (Height - WebWindow.ActualHeight) / 2;
                WebWindow.Navigate(obj.Url);
                WebWindow.Show();
            }
        }

        private void OnWebClose()
        {
            WebWindow.Close();
        }

        private void OnSettingsSaved()
        {
            ApplyLanguageSettings();
        }

        /// <summary>
        /// While a poll is running, further events are ignored, including their action. A null
        /// action keeps any earlier pending action.
        /// </summary>
        private void OnOffline(Action action)
        {
            if (_offlineStatusThread != null)
            {
                return;
            }

            if (action != null)
            {
                _offlineStatusAction = action;
            }
            _offlineStatusThread = new Thread(OfflineStatusThread);
            _offlineStatusThread.Start();
        }

        /// <summary>
        /// Cleared before invoking, so an action that triggers another offline/online cycle cannot
        /// run twice.
        /// </summary>
        private void OnOnline()
        {
            var action = _offlineStatusAction;
            _offlineStatusAction = null;
            action?.Invoke();
        }

        /// <summary>
        /// Removes stored credentials and saves settings before announcing the logout and returning
        /// to the login page; Settings stays disabled until the next login.
        /// </summary>
        private void OnLogout()
        {
            CredentialManager.DeleteCredentials();
            Settings.Save();
            Events.Get<LoggedOutEvent>().Publish();
            Events.Get<NavigateEvent>().Publish<LoginViewModel>();
            _settingsItem.Enabled = false;
        }

        private void OnLoggedIn()
        {
            _settingsItem.Enabled = true;
        }

        /// <summary>
        /// The close button either hides the window to the tray or quits the app, depending on the
        /// MinimizeToSysTray setting.
        /// </summary>
        private void OnClose()
        {
            if (Settings.MinimizeToSysTray)
            {
                Visibility = Visibility.Hidden;
            }
            else
            {
                Events.Get<QuitEvent>().Publish();
            }
        }

        private void OnQuit()
        {
            Application.Current.Shutdown();
        }

        #endregion
    }
}
