/*
 * Delivers a ServerModel payload to every subscriber on publish.
 */
using Torsalor.Windows.Models;

namespace Torsalor.Windows.Events
{
  public class ServerSelectionEvent : PubSubEvent<ServerModel> { }
}
