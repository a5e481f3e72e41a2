using System.Collections.Generic;

namespace Torsalor.Windows.Models
{
    /// <summary>
    /// A model that describes an animation.
    /// </summary>
    public sealed class AnimationModel
    {
        /// <summary>
        /// Gets the list of named animations. Animation are chosen and played using the file name specified in the list.
        /// </summary>
        public List<string> Animations { get; }

        /// <summary>
        /// Gets or sets a flag that indicates whether the animation should loop.
        /// </summary>
        public bool Loop { get; set; }

        public AnimationModel()
        {
            // The list is created here and has no setter, so it is never null and callers add
            // names to this one instance.
            Animations = new List<string>();
        }
    }
}
