/*
 * An event with no payload; Publish runs each subscribed Action in the order they subscribed.
 */
namespace Torsalor.Windows.Events
{
  public class QuitEvent : PubSubEvent { }
}
