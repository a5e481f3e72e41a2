/*
 * An event with no payload; publishing it calls each subscriber with no arguments.
 */
namespace Torsalor.Windows.Events
{
  public class ToggleConnectionEvent : PubSubEvent { }
}
