namespace Torsalor.Windows.Models
{
    /// <summary>
    /// A model describing a web page to open.
    /// </summary>
    public sealed class WebOpenModel
    {
        /// <summary>
        /// Gets the url path.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// Gets a value indicating whether the browser should be launched if not already active.
        /// </summary>
        public bool LaunchBrowser { get; }

        /// <summary>
        /// Creates a new <see cref="WebOpenModel"/>.
        /// </summary>
        /// <param name="url">The web url.</param>
        /// <param name="launchBrowser">If <c>true</c> the browser will be launched, otherwise it won't.</param>
        public WebOpenModel(string url, bool launchBrowser = false)
        {
            Url = url;
            // Unless the caller passes true, LaunchBrowser is false. The url is stored as given,
            // with no validation.
            LaunchBrowser = launchBrowser;
        }
    }
}
