namespace Torsalor.Windows.Models
{
    /// <summary>
    /// A model describing a notification.
    /// </summary>
    public class NotificationModel
    {
        /// <summary>
        /// Gets the notification title.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Gets the notification message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Creates a new <see cref="NotificationModel"/>.
        /// </summary>
        /// <param name="title">The notification title.</param>
        /// <param name="message">The notification message.</param>
        public NotificationModel(string title, string message)
        {
            // Both values are set only here and exposed read-only, so a notification cannot change
            // after it is created. Null values are accepted.
            Title = title;
            Message = message;
        }
    }
}
