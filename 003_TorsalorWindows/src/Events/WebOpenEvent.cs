/*
 * Wraps a URL and a launch flag in a WebOpenModel. PublishObject sends the payload's ToString
 * text, or null when the payload is null.
 */
using Torsalor.Windows.Models;

namespace Torsalor.Windows.Events
{
  public class WebOpenEvent : PubSubEvent<WebOpenModel>
  {
    public void Publish(string url, bool launchBrowser = false)
    {
      Publish(new WebOpenModel(url, launchBrowser));
    }

    public void PublishObject(object payload, bool launchBrowser = false)
    {
      Publish(payload?.ToString(), launchBrowser);
    }
  }
}
