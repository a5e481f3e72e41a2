/*
 * Publishes AnimationControlModel payloads. Show and Play each send a new model with only their
 * own flag set to true.
 */
using Torsalor.Windows.Models;

namespace Torsalor.Windows.Events
{
  public class AnimationControlEvent : PubSubEvent<AnimationControlModel>
  {
    public void Show()
    {
      AnimationControlModel model = new AnimationControlModel { Show = true };
      Publish(model);
    }

    public void Play()
    {
      AnimationControlModel model = new AnimationControlModel { Play = true };
      Publish(model);
    }
  }
}
