/*
 * Carries a bool; the parameterless Publish sends false.
 */
namespace Torsalor.Windows.Events
{
  public class UpdateCheckEvent : PubSubEvent<bool>
  {
    public void Publish()
    {
      Publish(false);
    }
  }
}
