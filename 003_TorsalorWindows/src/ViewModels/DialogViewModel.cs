namespace Torsalor.Windows.ViewModels
{
    using System;
    using Torsalor.Windows.Events;
    using Torsalor.Windows.Models;
    using Torsalor.Windows.Mvvm;
    using Torsalor.Utilities;

    /// <summary>
    ///     The <see cref="DialogViewModel"/> class
    /// </summary>
    public class DialogViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        ///     The <see cref="DialogCommand"/>
        /// </summary>
        /// <value>
        ///     The <see cref="DelegateCommand{Nullable{DialogModelResult}}"/>
        /// </value>
        public DelegateCommand<DialogModelResult?> DialogCommand { get; }

        /// <summary>
        ///     Event which is fired when the dialog is completed
        /// </summary>
        public event EventHandler DialogCompleted;

        /// <summary>
        ///     Gets the title of the <see cref="DialogModel"/>
        /// </summary>
        /// <value>
        ///     String value indicating the title of the <see cref="DialogModel"/>
        /// </value>
        public string Title
        {
            // A null title, whether unset or set to null, always reads as "PELDETO". The stored
            // field stays null.
            get => _title ?? "PELDETO";
            set => SetProperty(ref _title, value);
        }
        private string _title;

        /// <summary>
        ///     Gets the message of the <see cref="DialogModel"/>
        /// </summary>
        /// <value>
        ///     String value indicating the message of the <see cref="DialogModel"/>
        /// </value>
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }
        private string _message;

        /// <summary>
        ///     Gets the primary action of the <see cref="DialogModel"/>
        /// </summary>
        /// <value>
        ///     String value indicating the primary action of the <see cref="DialogModel"/>
        /// </value>
        public string Primary
        {
            get => _primary;
            set => SetProperty(ref _primary, value);
        }
        private string _primary;

        /// <summary>
        ///     Gets the secondary action of the <see cref="DialogModel"/>
        /// </summary>
        /// <value>
        ///     String value indicating the secondary action of the <see cref="DialogModel"/>
        /// </value>
        public string Secondary
        {
            get => _secondary;
            set
            {
                SetProperty(ref _secondary, value);
                // HasSecondaryAction follows Secondary on every set, so a null or empty secondary
                // action hides the second button.
                HasSecondaryAction = !value.NullOrEmpty();
            }
        }
        private string _secondary;

        /// <summary>
        ///     Gets a value indicating whether the <see cref="DialogModel"/> has a secondary action
        /// </summary>
        /// <value>
        ///     Boolean value indicating whether the <see cref="DialogModel"/> has a secondary action
        /// </value>
        public bool HasSecondaryAction
        {
            get => _hasSecondaryAction;
            set => SetProperty(ref _hasSecondaryAction, value);
        }
        private bool _hasSecondaryAction;

        /// <summary>
        ///     The <see cref="DialogModel"/> instance
        /// </summary>
        /// <value>
        ///     The <see cref="DialogModel"/> instance
        /// </value>
        private DialogModel _dialogModel;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DialogViewModel" /> class
        /// </summary>
        public DialogViewModel()
        {
            // The command parameter is a nullable result, so a button can report no result by
            // passing null.
            DialogCommand = new DelegateCommand<DialogModelResult?>(OnDialogCommand);

            // Subscribe to events
            Events.Get<DialogEvent>().Subscribe(OnDialog);
        }

        #endregion

        /// <summary>
        ///     Handles the <see cref="DialogEvent"/>
        /// </summary>
        /// <param name="obj">The <see cref="DialogModel"/> instance</param>
        private void OnDialog(DialogModel obj)
        {
            // The displayed text is replaced on every DialogEvent. A later event overwrites an
            // open dialog's content and target model.
            Title = obj.Title;
            Message = obj.Message;
            Primary = obj.PrimaryAction;
            Secondary = obj.SecondaryAction;
            // The same model instance the publisher passed is kept, so the result written in
            // OnDialogCommand reaches that publisher.
            _dialogModel = obj;
        }

        /// <summary>
        ///     Handles the <see cref="DialogCommand"/>
        /// </summary>
        /// <param name="obj">The <see cref="Nullable{DialogModelResult}"/></param>
        private void OnDialogCommand(DialogModelResult? obj)
        {
            // The result is written into the model before DialogCompleted is raised, so handlers
            // read the final value. A null parameter is stored as null.
            _dialogModel.Result = obj;

            // The event carries no data. Listeners read the outcome from the DialogModel they
            // published.
            DialogCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
