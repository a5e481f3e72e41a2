/*
 * Base for view models that raise property-change notifications on the application's dispatcher
 * thread and reach shared settings, localized strings, events, logging and the API client through
 * static accessors. Derived classes store backing fields through SetProperty, which notifies
 * listeners and then calls the OnPropertyChanged hook.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Torsalor.Windows.Events;
using Torsalor.Windows.Properties;
using Torsalor.Logging;
using Torsalor.Clients;
using Torsalor.Windows.Utilities;

namespace Torsalor.Windows.ViewModels {
    public abstract class ViewModelBase : INotifyPropertyChanged {

        internal static Settings Settings => Settings.Default;
        /// <summary>
        /// Indexer lets bindings fetch a resource string by its name.
        /// </summary>
        public string this[string resourceName] => Resources.ResourceManager.GetString(resourceName);

        protected static Dispatcher Dispatcher => Application.Current?.Dispatcher;
        protected static EventAggregator Events => EventAggregator.Instance;
        protected static Logger Log => Logger.DefaultInstance;
        protected static TorsalorApiClient Api => TorsalorApiClient.DefaultInstance;

        public event PropertyChangedEventHandler PropertyChanged;
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null) {
            var dispatcher = Dispatcher;
            // An equal value, or having no running Application, returns false and leaves the field
            // unchanged.
            if (Equals(field, value) || dispatcher == null) { return false; }
            field = value;

            if (dispatcher.CheckAccess()) {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                OnPropertyChanged(propertyName);
            } else {
                // Off the UI thread, notification runs synchronously through Invoke; any handler
                // exception is logged, and true is still returned because the field is already
                // set.
                try {
                    dispatcher.Invoke(() =>
                        {
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                            OnPropertyChanged(propertyName);
                        });
                } catch (Exception ex) { Log.Write($"Dispatcher: {ex}"); }
            }

            return true;
        }

        /// <summary>
        /// Hook for derived classes; it runs after the PropertyChanged handlers, on the dispatcher
        /// thread.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName) { }
    }
}
