// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.ModelMesh.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Has no Tag property, unlike XNA's ModelMesh.
    /// </summary>
    public sealed class ModelMesh
    {
        internal ModelMesh(string name, ModelBone parentBone, BoundingSphere boundingSphere,
            VertexBuffer vertexBuffer, IndexBuffer indexBuffer, ModelMeshPart[] parts)
        {
            Name = name;
            ParentBone = parentBone;
            BoundingSphere = boundingSphere;
            VertexBuffer = vertexBuffer;
            IndexBuffer = indexBuffer;
            MeshParts = new ModelMeshPartCollection(parts);
            Effects = new ModelEffectCollection();
            foreach (ModelMeshPart part in parts)
                part.m_Mesh = this;
            Effects.Refresh(MeshParts);
        }

        public string Name { get; private set; }
        public ModelBone ParentBone { get; private set; }
        public BoundingSphere BoundingSphere { get; private set; }
        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }
        public ModelEffectCollection Effects { get; private set; }

        /// <summary>Nothing is drawn: there is no GPU behind the stand-in.</summary>
        public void Draw()
        {
        }
    }
}
