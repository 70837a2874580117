// Stands in for the SkinnedModel library (a modified copy of XNA's Skinned Model sample): its
// content type reader for SkinningData. It builds the data from the content list's arguments.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// Arguments: bone count, clip name, clip length in seconds, "loop" or "once". The skeleton is
    /// a root with every other bone its child, all at the identity; the clip holds one keyframe
    /// per bone at time 0 with that bone's bind pose, so it plays for its length without moving.
    /// </summary>
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            int boneCount = input.ReadInt32();
            string clipName = input.ReadString();
            float seconds = input.ReadSingle();
            string playing = input.ReadString();
            if (boneCount < 1)
                throw new ContentLoadException("Error loading \"" + input.AssetName + "\". A skeleton has at least one bone.");
            if (playing != "loop" && playing != "once")
                throw new ContentLoadException("Error loading \"" + input.AssetName + "\". A clip plays \"loop\" or \"once\".");

            List<Matrix> bindPose = new List<Matrix>();
            List<Matrix> inverseBindPose = new List<Matrix>();
            List<int> hierarchy = new List<int>();
            List<Keyframe> keyframes = new List<Keyframe>();
            for (int bone = 0; bone < boneCount; bone++)
            {
                bindPose.Add(Matrix.Identity);
                inverseBindPose.Add(Matrix.Identity);
                hierarchy.Add(bone == 0 ? -1 : 0);
                keyframes.Add(new Keyframe(bone, TimeSpan.Zero, Matrix.Identity));
            }

            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            clips.Add(clipName, new AnimationClip(TimeSpan.FromSeconds(seconds), keyframes, playing == "loop"));
            return new SkinningData(clips, bindPose, inverseBindPose, hierarchy);
        }
    }
}
