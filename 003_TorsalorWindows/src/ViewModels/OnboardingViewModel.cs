namespace Torsalor.Windows.ViewModels
{
    using System;
    using Torsalor.Windows.Events;
    using Torsalor.Windows.Mvvm;

    /// <summary>
    ///     The <see cref="OnboardingViewModel"/> class
    /// </summary>
    public class OnboardingViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        ///     Gets the <see cref="CloseCommand"/>
        /// </summary>
        /// <value>
        ///     The <see cref="DelegateCommand"/>
        /// </value>
        public DelegateCommand CloseCommand { get; }

        /// <summary>
        ///     The event which is fired when the <see cref="OnboardingViewModel"/> is displayed.
        /// </summary>
        public event EventHandler OnboardingLoaded;

        /// <summary>
        ///     The event which is fired when the <see cref="OnboardingViewModel"/> is hidden.
        /// </summary>
        public event EventHandler OnboardingUnloaded;

        /// <summary>
        /// Tracks whether onboarding is currently shown, so the Loaded and Unloaded events fire
        /// only when that state changes.
        /// </summary>
        private bool _open;

        #endregion

        /// <summary>
        ///     Initializes a new instance of the <see cref="OnboardingViewModel" /> class
        /// </summary>
        public OnboardingViewModel()
        {
            // Commands
            CloseCommand = new DelegateCommand(OnClose);
            
            // Events
            Events.Get<NavigateEvent>().Subscribe(OnNavigate);
        }

        /// <summary>
        ///     Handles the <see cref="NavigateEvent"/>
        /// </summary>
        /// <param name="obj">The <see cref="Type"/></param>
        private void OnNavigate(Type obj)
        {
            // Only an exact match on this view model's runtime type counts as shown. Navigating to
            // any other view model counts as hidden.
            var newState = obj == GetType();
            // Repeated navigation to the same state raises nothing. For example, two navigations
            // to MainViewModel in a row raise Unloaded at most once.
            if(_open != newState)
            {
                // The state is updated before either event is raised, so handlers see the new
                // value.
                _open = newState;
                (_open ? OnboardingLoaded : OnboardingUnloaded)?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Handles the <see cref="CloseCommand"/>
        /// </summary>
        private void OnClose()
        {
            // Closing only navigates to the main view. The resulting NavigateEvent then reaches
            // OnNavigate and raises OnboardingUnloaded.
            Events.Get<NavigateEvent>().Publish<MainViewModel>();
        }
    }
}
