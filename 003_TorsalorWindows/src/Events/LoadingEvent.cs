/*
 * Adds a Publish overload that wraps a message and an optional cancel event in a LoadingModel.
 */
using Torsalor.Windows.Models;

namespace Torsalor.Windows.Events
{
  public class LoadingEvent : PubSubEvent<LoadingModel>
  {
    public void Publish(string message, PubSubEvent cancelEvent = null)
    {
      Publish(new LoadingModel(message, cancelEvent));
    }
  }
}
