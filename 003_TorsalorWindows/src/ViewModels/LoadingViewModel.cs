/*
 * Shows a loading screen. When a LoadingEvent arrives, it copies the message and keeps the cancel
 * event the caller supplied, then navigates to itself. Cancelling is allowed only when that event
 * exists, and the cancel command publishes it so the cancellation goes back to whoever requested
 * the loading screen.
 */
using System;
using Torsalor.Windows.Events;
using Torsalor.Windows.Models;
using Torsalor.Windows.Mvvm;

namespace Torsalor.Windows.ViewModels
{
    public class LoadingViewModel : ViewModelBase
    {
        private bool _cancelAllowed;
        private string _messsage;

        private PubSubEvent _cancelEvent;

        public DelegateCommand CancelCommand { get; }

        public bool CancelAllowed
        {
            get => _cancelAllowed;
            set => SetProperty(ref _cancelAllowed, value);
        }
        public string Message
        {
            get => _messsage;
            set => SetProperty(ref _messsage, value);
        }

        private NavigateEvent NavigateEvent { get; }

        public LoadingViewModel()
        {
            CancelCommand = new DelegateCommand(OnCancel);
            NavigateEvent = Events.Get<NavigateEvent>();

            Events.Get<LoadingEvent>().Subscribe(OnLoading);
        }
        private void OnCancel()
        {
            // The null-conditional means cancel does nothing when the last LoadingModel had no
            // cancel event.
            _cancelEvent?.Publish();
        }
        private void OnLoading(LoadingModel model)
        {
            Message = model.Message;
            _cancelEvent = model.CancelEvent;
            CancelAllowed = _cancelEvent != null;
            NavigateEvent.Publish<LoadingViewModel>();
        }
    }
}
