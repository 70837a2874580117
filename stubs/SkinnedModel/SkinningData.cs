// Stands in for the SkinnedModel library (a modified copy of XNA's Skinned Model sample): SkinningData.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// A skinned model's skeleton and its animation clips, kept in Model.Tag. Bone i's parent is
    /// SkeletonHierarchy[i] (-1 for the root), and a parent always comes before its children.
    /// </summary>
    public class SkinningData
    {
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            if (animationClips == null)
                throw new ArgumentNullException("animationClips");
            if (bindPose == null)
                throw new ArgumentNullException("bindPose");
            if (inverseBindPose == null)
                throw new ArgumentNullException("inverseBindPose");
            if (skeletonHierarchy == null)
                throw new ArgumentNullException("skeletonHierarchy");
            if (inverseBindPose.Count != bindPose.Count || skeletonHierarchy.Count != bindPose.Count)
                throw new ArgumentException("The bind pose, inverse bind pose and hierarchy must have one entry per bone.");

            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }

        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        /// <summary>Each bone's transform relative to its parent, when no clip moves it.</summary>
        public List<Matrix> BindPose { get; private set; }

        /// <summary>The inverse of each bone's bind pose relative to the model.</summary>
        public List<Matrix> InverseBindPose { get; private set; }

        public List<int> SkeletonHierarchy { get; private set; }
    }
}
