namespace Torsalor.Windows.Models
{
    /// <summary>
    /// Contains detailed information about the current <see cref="AnimationModel"/>
    /// </summary>
    public sealed class AnimationDetailsModel
    {
        /// <summary>
        /// Indicates whether the animation is playing.
        /// </summary>
        public bool Playing { get; set; }

        /// <summary>
        /// Indicates whether the animation is playing and should loop.
        /// </summary>
        public bool PlayingLoop { get; set; }

        /// <summary>
        /// Gets or sets the name of the last animation played.
        /// </summary>
        public string LastAnimationName { get; set; }
    }
}
