/*
 * Sends a Type; Publish<T>() sends typeof(T) to the subscribers.
 */
using System;

namespace Torsalor.Windows.Events
{
  public class NavigateEvent : PubSubEvent<Type>
  {
    public void Publish<T>()
    {
      Publish(typeof(T));
    }
  }
}
