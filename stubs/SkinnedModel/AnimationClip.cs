// Stands in for the SkinnedModel library (a modified copy of XNA's Skinned Model sample): AnimationClip.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SkinnedModel
{
    /// <summary>
    /// Keyframes over a duration. A looping clip starts over at its end; one that does not loop
    /// stops on its last pose, and the player then reports BlendOutReached.
    /// </summary>
    public class AnimationClip
    {
        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes, bool isLooping)
        {
            if (keyframes == null)
                throw new ArgumentNullException("keyframes");
            if (duration < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException("duration");

            Duration = duration;
            // Kept in time order; keyframes at the same time keep the order they were given in.
            Keyframes = keyframes.OrderBy(k => k.Time).ToList();
            IsLooping = isLooping;
        }

        public TimeSpan Duration { get; private set; }
        public List<Keyframe> Keyframes { get; private set; }
        public bool IsLooping { get; private set; }
    }
}
