/*
 * AnimationEvent packs a loop flag and animation names into one model. AnimationQueryEvent returns
 * a model that subscribers filled in while publishing ran synchronously.
 */
using System.Collections.Generic;
using Torsalor.Windows.Models;

namespace Torsalor.Windows.Events
{
  /* Animation Event */

  public class AnimationEvent : PubSubEvent<AnimationModel>
  {
    public void Publish(bool loop, params string[] animations)
    {
      AnimationModel model = new AnimationModel { Loop = loop };
      model.Animations.AddRange(animations);

      base.Publish(model);
    }

    /// <summary>
    /// Names passed alone loop by default: Publish("a", "b") sends Loop true with both names.
    /// </summary>
    public void Publish(params string[] animations)
    {
      Publish(true, animations);
    }
  }

  /* Animation Query Event */

  public class AnimationQueryEvent : PubSubEvent<AnimationDetailsModel>
  {
    public new AnimationDetailsModel Publish()
    {
      AnimationDetailsModel model = new AnimationDetailsModel();
      base.Publish(model);

      return model;
    }
  }
}
