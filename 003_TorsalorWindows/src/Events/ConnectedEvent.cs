/*
 * An event with no payload; Publish runs every subscribed Action in the order they subscribed.
 */
namespace Torsalor.Windows.Events
{
  public class ConnectedEvent : PubSubEvent { }
}
