// Stands in for the SkinnedModel library (a modified copy of XNA's Skinned Model sample): Keyframe.
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>From Time on, Bone's transform relative to its parent is Transform.</summary>
    public class Keyframe
    {
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        public int Bone { get; private set; }
        public TimeSpan Time { get; private set; }
        public Matrix Transform { get; private set; }
    }
}
