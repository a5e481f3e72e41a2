/*
 * The typed counterpart of the parameterless event: subscribers receive the published payload, and
 * each call goes through InternalExecute while the list stays locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torsalor.Windows.Events
{
  public abstract class PubSubEvent<TPayload> : EventBase
  {
    private readonly List<Action<TPayload>> _subscribers;

    protected PubSubEvent()
    {
      _subscribers = new List<Action<TPayload>>();
    }

    public void Subscribe(Action<TPayload> action)
    {
      lock (_subscribers)
      {
        _subscribers.Add(action);
      }
    }

    public override void Unsubscribe()
    {
      lock (_subscribers)
      {
        _subscribers.Clear();
      }
    }

    public void Publish(TPayload payload)
    {
      lock (_subscribers)
      {
        // Iterating a copy means a handler that subscribes on the same thread during publishing
        // doesn't alter the list being enumerated.
        _subscribers.ToList().ForEach(action => InternalExecute(() => action.Invoke(payload)));
      }
    }
  }
}
