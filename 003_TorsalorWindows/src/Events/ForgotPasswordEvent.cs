/*
 * Sends a string payload to each subscriber when published.
 */
namespace Torsalor.Windows.Events
{
  public class ForgotPasswordEvent : PubSubEvent<string> { }
}
