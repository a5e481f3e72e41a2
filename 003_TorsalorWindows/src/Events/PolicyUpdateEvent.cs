/*
 * Sends a Policy payload to each subscriber when published.
 */
using Torsalor.Windows.Models;

namespace Torsalor.Windows.Events
{
  public class PolicyUpdateEvent : PubSubEvent<Policy> { }
}
