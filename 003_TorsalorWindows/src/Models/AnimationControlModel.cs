namespace Torsalor.Windows.Models
{
    /// <summary>
    /// A model used to change the play and show states of animations.
    /// </summary>
    public sealed class AnimationControlModel
    {
        /// <summary>
        /// Gets or sets the flag used to play or pause.
        /// </summary>
        public bool? Play { get; set; }

        /// <summary>
        /// Gets or sets the flag used to show or hide.
        /// </summary>
        public bool? Show { get; set; }
    }
}
