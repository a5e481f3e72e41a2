using System;
using System.Collections.Generic;

namespace Torsalor.Windows.Events
{
  /// <summary>
  /// Hands out one instance per event type, created on first request.
  /// </summary>
  public class EventAggregator
  {
    private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

    public static EventAggregator Instance { get; } = new EventAggregator();

    public T Get<T>() where T : EventBase, new()
    {
      lock (_events)
      {
        if (!_events.TryGetValue(typeof(T), out EventBase instance))
        {
          instance = new T();
          _events.Add(typeof(T), instance);
        }

        return (T)instance;
      }
    }

    /// <summary>
    /// Removes the subscribers of every event handed out so far.
    /// </summary>
    public void UnsubscribeAll()
    {
      lock (_events)
      {
        foreach (EventBase instance in _events.Values)
          instance.Unsubscribe();
      }
    }
  }
}
