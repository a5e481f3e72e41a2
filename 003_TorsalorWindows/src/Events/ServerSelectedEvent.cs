/*
 * Sends a ServerModel to each subscriber when published.
 */
using Torsalor.Windows.Models;

namespace Torsalor.Windows.Events
{
  public class ServerSelectedEvent : PubSubEvent<ServerModel> { }
}
