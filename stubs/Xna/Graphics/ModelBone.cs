// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.ModelBone.
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class ModelBone
    {
        internal ModelBone(int index, string name, ModelBone parent, Matrix transform)
        {
            Index = index;
            Name = name;
            Parent = parent;
            Transform = transform;
        }

        public int Index { get; private set; }
        public string Name { get; private set; }
        public ModelBone Parent { get; private set; }

        /// <summary>The transform relative to the parent bone.</summary>
        public Matrix Transform { get; private set; }
    }
}
