// Stands in for the SkinnedModel library (a modified copy of XNA's Skinned Model sample): AnimationPlayer.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Plays one clip on a skeleton. Update moves the clip's time on, applies the keyframes that
    /// time has reached, and rebuilds the bone, world and skin transforms. A clip that loops wraps
    /// at its end; one that does not stops on its last pose and BlendOutReached becomes true until
    /// the next StartClip. With no clip (StartClip(null)) the pose stays as it is.
    /// </summary>
    public class AnimationPlayer
    {
        private readonly SkinningData m_SkinningData;
        private readonly Matrix[] m_BoneTransforms;
        private readonly Matrix[] m_WorldTransforms;
        private readonly Matrix[] m_SkinTransforms;

        private AnimationClip m_CurrentClip;
        private TimeSpan m_CurrentTime;
        private int m_NextKeyframe;
        private bool m_EndReached;

        public AnimationPlayer(SkinningData skinningData)
        {
            if (skinningData == null)
                throw new ArgumentNullException("skinningData");

            m_SkinningData = skinningData;
            int boneCount = skinningData.BindPose.Count;
            m_BoneTransforms = new Matrix[boneCount];
            m_WorldTransforms = new Matrix[boneCount];
            m_SkinTransforms = new Matrix[boneCount];

            skinningData.BindPose.CopyTo(m_BoneTransforms);
            UpdateWorldTransforms(Matrix.Identity);
            UpdateSkinTransforms();
        }

        public AnimationClip CurrentClip
        {
            get { return m_CurrentClip; }
        }

        /// <summary>True once a clip that does not loop has played to its end.</summary>
        public bool BlendOutReached
        {
            get { return m_EndReached; }
        }

        /// <summary>Starts the clip from its beginning on the bind pose; null stops playing.</summary>
        public void StartClip(AnimationClip clip)
        {
            m_CurrentClip = clip;
            m_CurrentTime = TimeSpan.Zero;
            m_NextKeyframe = 0;
            m_EndReached = false;
            m_SkinningData.BindPose.CopyTo(m_BoneTransforms);
        }

        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            UpdateBoneTransforms(time, relativeToCurrentTime);
            UpdateWorldTransforms(rootTransform);
            UpdateSkinTransforms();
        }

        /// <summary>Each bone relative to its parent.</summary>
        public Matrix[] GetBoneTransforms()
        {
            return m_BoneTransforms;
        }

        /// <summary>Each bone in the world: relative to the model, times the root transform.</summary>
        public Matrix[] GetWorldTransforms()
        {
            return m_WorldTransforms;
        }

        /// <summary>Each bone's inverse bind pose times its world transform, for skinning.</summary>
        public Matrix[] GetSkinTransforms()
        {
            return m_SkinTransforms;
        }

        private void UpdateBoneTransforms(TimeSpan time, bool relativeToCurrentTime)
        {
            if (m_CurrentClip == null)
                return;

            if (relativeToCurrentTime)
                time += m_CurrentTime;
            if (time < TimeSpan.Zero)
                time = TimeSpan.Zero;

            TimeSpan duration = m_CurrentClip.Duration;
            if (time >= duration)
            {
                if (m_CurrentClip.IsLooping && duration > TimeSpan.Zero)
                {
                    time = TimeSpan.FromTicks(time.Ticks % duration.Ticks);
                }
                else
                {
                    time = duration;
                    m_EndReached = true;
                }
            }

            // Going back in time (a wrap) replays the keyframes from the bind pose.
            if (time < m_CurrentTime)
            {
                m_NextKeyframe = 0;
                m_SkinningData.BindPose.CopyTo(m_BoneTransforms);
            }
            m_CurrentTime = time;

            List<Keyframe> keyframes = m_CurrentClip.Keyframes;
            while (m_NextKeyframe < keyframes.Count && keyframes[m_NextKeyframe].Time <= m_CurrentTime)
            {
                Keyframe keyframe = keyframes[m_NextKeyframe];
                m_BoneTransforms[keyframe.Bone] = keyframe.Transform;
                m_NextKeyframe++;
            }
        }

        private void UpdateWorldTransforms(Matrix rootTransform)
        {
            List<int> parents = m_SkinningData.SkeletonHierarchy;
            for (int bone = 0; bone < m_WorldTransforms.Length; bone++)
            {
                int parent = parents[bone];
                if (parent < 0)
                    m_WorldTransforms[bone] = m_BoneTransforms[bone] * rootTransform;
                else
                    m_WorldTransforms[bone] = m_BoneTransforms[bone] * m_WorldTransforms[parent];
            }
        }

        private void UpdateSkinTransforms()
        {
            List<Matrix> inverseBindPose = m_SkinningData.InverseBindPose;
            for (int bone = 0; bone < m_SkinTransforms.Length; bone++)
                m_SkinTransforms[bone] = inverseBindPose[bone] * m_WorldTransforms[bone];
        }
    }
}
