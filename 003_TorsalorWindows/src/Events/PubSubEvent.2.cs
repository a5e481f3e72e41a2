/*
 * Keeps a locked list of parameterless callbacks. Publish runs them in the order they subscribed,
 * each through InternalExecute, while still holding the lock.
 */
using System;
using System.Collections.Generic;

namespace Torsalor.Windows.Events
{
  public abstract class PubSubEvent : EventBase
  {
    private readonly List<Action> _subscribers;

    protected PubSubEvent()
    {
      _subscribers = new List<Action>();
    }

    public void Subscribe(Action action)
    {
      lock (_subscribers)
      {
        _subscribers.Add(action);
      }
    }

    /// <summary>
    /// Removes every subscriber at once; no method removes a single one.
    /// </summary>
    public override void Unsubscribe()
    {
      lock (_subscribers)
      {
        _subscribers.Clear();
      }
    }

    public void Publish()
    {
      lock (_subscribers)
      {
        _subscribers.ForEach(InternalExecute);
      }
    }
  }
}
