/*
 * Lets callers publish a title and a message, which are wrapped in a NotificationModel for
 * subscribers.
 */
using Torsalor.Windows.Models;

namespace Torsalor.Windows.Events
{
  public class NotificationEvent : PubSubEvent<NotificationModel>
  {
    public void Publish(string title, string message)
    {
      Publish(new NotificationModel(title, message));
    }
  }
}
