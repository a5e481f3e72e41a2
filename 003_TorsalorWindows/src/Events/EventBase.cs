/*
 * Base for the events. InternalExecute runs a subscriber call inline when already on the UI thread
 * or when there is no application; otherwise it blocks while the dispatcher runs the call.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Torsalor.Windows.Events
{
  public abstract class EventBase
  {
    private static Dispatcher Dispatcher
    {
      get { return Application.Current?.Dispatcher; }
    }

    public abstract void Unsubscribe();

    protected void InternalExecute(Action action)
    {
      Dispatcher dispatcher = Dispatcher;

      if (dispatcher != null && !dispatcher.CheckAccess())
        dispatcher.Invoke(action);
      else
        action();
    }
  }
}
