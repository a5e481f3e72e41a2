namespace Torsalor.Windows.Models
{
    /// <summary>
    /// A model for the loading splash screen.
    /// </summary>
    public sealed class LoadingModel
    {
        /// <summary>
        /// Gets the loading message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets the cancel event. If populated, a visible cancel button will be shown.
        /// </summary>
        public Events.PubSubEvent CancelEvent { get; }

        /// <summary>
        /// Creates a new <see cref="LoadingModel"/>.
        /// </summary>
        /// <param name="message">The loading message.</param>
        /// <param name="cancelEvent">The cancel event.</param>
        public LoadingModel(string message, Events.PubSubEvent cancelEvent = null)
        {
            // The message is stored as given, without any check.
            Message = message;
            // A null cancel event, which is the default, means no cancel button is shown.
            CancelEvent = cancelEvent;
        }
    }
}
