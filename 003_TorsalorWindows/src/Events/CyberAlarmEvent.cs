/*
 * Sends a CyberAlarmModel to every subscriber when published.
 */
using Torsalor.Windows.Models;

namespace Torsalor.Windows.Events
{
  public class CyberAlarmEvent : PubSubEvent<CyberAlarmModel> { }
}
