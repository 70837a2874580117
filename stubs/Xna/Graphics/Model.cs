// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.Model.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Bones and meshes, as the content list describes them (the ContentManager builds it), or
    /// empty when made with the public constructor.
    /// </summary>
    public sealed class Model
    {
        public Model()
            : this(new ModelBone[0], new ModelMesh[0])
        {
        }

        internal Model(ModelBone[] bones, ModelMesh[] meshes)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
        }

        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }
        public object Tag { get; set; }

        /// <summary>
        /// Writes each bone's transform relative to the model: its own transform times its parent's
        /// absolute one. Parents come before their children in Bones.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            if (destinationBoneTransforms == null)
                throw new ArgumentNullException("destinationBoneTransforms");
            if (destinationBoneTransforms.Length < Bones.Count)
                throw new ArgumentOutOfRangeException("destinationBoneTransforms");

            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone bone = Bones[i];
                if (bone.Parent == null)
                    destinationBoneTransforms[i] = bone.Transform;
                else
                    destinationBoneTransforms[i] = bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }
}
