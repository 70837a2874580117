// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.ModelMeshPart.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>One indexed triangle list in its mesh's vertex and index buffers.</summary>
    public sealed class ModelMeshPart
    {
        internal ModelMesh m_Mesh;
        private Effect m_Effect;

        internal ModelMeshPart(VertexDeclaration vertexDeclaration, int vertexStride, int numVertices,
            int primitiveCount)
        {
            VertexDeclaration = vertexDeclaration;
            VertexStride = vertexStride;
            NumVertices = numVertices;
            PrimitiveCount = primitiveCount;
        }

        public Effect Effect
        {
            get { return m_Effect; }
            set
            {
                m_Effect = value;
                if (m_Mesh != null)
                    m_Mesh.Effects.Refresh(m_Mesh.MeshParts);
            }
        }

        public VertexDeclaration VertexDeclaration { get; private set; }
        public int VertexStride { get; private set; }
        /// <summary>
        /// StreamOffset, BaseVertex and StartIndex are fixed at zero here, where XNA gives each
        /// part its own values from the loaded content.
        /// </summary>
        public int StreamOffset { get { return 0; } }
        public int BaseVertex { get { return 0; } }
        public int NumVertices { get; private set; }
        public int PrimitiveCount { get; private set; }
        public int StartIndex { get { return 0; } }
    }
}
