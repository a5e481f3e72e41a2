/*
 * Sends a sequence of ServerModel items to each subscriber.
 */
using Torsalor.Windows.Models;
using System.Collections.Generic;

namespace Torsalor.Windows.Events
{
  public class ServersLoadedEvent : PubSubEvent<IEnumerable<ServerModel>> { }
}
