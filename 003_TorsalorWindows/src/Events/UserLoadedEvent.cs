/*
 * Sends a UserModel to each subscriber when published.
 */
using Torsalor.Windows.Models;

namespace Torsalor.Windows.Events
{
  public class UserLoadedEvent : PubSubEvent<UserModel> { }
}
