/*
 * Sends the Win32 PowerModes value to each subscriber when published.
 */
using Microsoft.Win32;

namespace Torsalor.Windows.Events
{
  public class PowerModeEvent : PubSubEvent<PowerModes> { }
}
