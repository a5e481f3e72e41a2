using Torsalor.Windows.Properties;

namespace Torsalor.Windows.Models
{
    /// <summary>
    /// A model that renders a dialog window.
    /// </summary>
    public sealed class DialogModel
    {
        /// <summary>
        /// The title of the dialog.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// The message of the dialog.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The label of the primary action button. If null the button will be hidden.
        /// </summary>
        public string PrimaryAction { get; set; }

        /// <summary>
        /// The label of the secondary action button. If null the button will be hidden.
        /// </summary>
        public string SecondaryAction { get; set; }

        /// <summary>
        /// Gets or sets the result of the dialog.
        /// </summary>
        public DialogModelResult? Result { get; set; }

        public DialogModel(string title, string message, string primaryAction, string secondaryAction)
        {
            Title = title;
            Message = message;
            // A null primary label falls back to the localized OK resource, so a new dialog always
            // shows a primary button. Passing null hides only the secondary button.
            PrimaryAction = primaryAction ?? Resources.Button_OK;
            SecondaryAction = secondaryAction;
        }
    }
}
