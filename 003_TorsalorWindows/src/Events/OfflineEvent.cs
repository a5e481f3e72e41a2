/*
 * Carries an Action payload; the parameterless Publish sends null as that Action.
 */
using System;

namespace Torsalor.Windows.Events
{
  public class OfflineEvent : PubSubEvent<Action>
  {
    public new void Publish()
    {
      Publish(null);
    }
  }
}
