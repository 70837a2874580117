// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.GraphicsDevice and its state holders (RenderState, SamplerState(s), TextureCollection, VertexStream(s)).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A device that draws nothing. States, targets and sources are kept so they can be read back;
    /// clears and draw calls are accepted and ignored.
    /// </summary>
    public class GraphicsDevice
    {
        private readonly RenderState m_RenderState = new RenderState();
        private readonly SamplerStateCollection m_SamplerStates = new SamplerStateCollection();
        private readonly TextureCollection m_VertexTextures = new TextureCollection();
        private readonly VertexStreamCollection m_Vertices = new VertexStreamCollection();
        private readonly RenderTarget2D[] m_RenderTargets = new RenderTarget2D[4];

        internal GraphicsDevice(PresentationParameters presentationParameters)
        {
            if (presentationParameters == null)
                throw new ArgumentNullException("presentationParameters");

            Viewport viewport = new Viewport();
            viewport.X = 0;
            viewport.Y = 0;
            viewport.Width = presentationParameters.BackBufferWidth;
            viewport.Height = presentationParameters.BackBufferHeight;
            Viewport = viewport;

            if (presentationParameters.EnableAutoDepthStencil)
                DepthStencilBuffer = new DepthStencilBuffer(this, presentationParameters.BackBufferWidth,
                    presentationParameters.BackBufferHeight, presentationParameters.AutoDepthStencilFormat);
        }

        public Viewport Viewport { get; set; }

        public RenderState RenderState
        {
            get { return m_RenderState; }
        }

        public SamplerStateCollection SamplerStates
        {
            get { return m_SamplerStates; }
        }

        public TextureCollection VertexTextures
        {
            get { return m_VertexTextures; }
        }

        public VertexStreamCollection Vertices
        {
            get { return m_Vertices; }
        }

        public VertexDeclaration VertexDeclaration { get; set; }

        public IndexBuffer Indices { get; set; }

        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        /// <summary>Sets (or with null, clears) the target at an index; index 0 null means the back buffer.</summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            // Only the index range is checked and the target is stored; unlike XNA, the Viewport
            // is not reset to the new target's size.
            if (renderTargetIndex < 0 || renderTargetIndex >= m_RenderTargets.Length)
                throw new ArgumentOutOfRangeException("renderTargetIndex");
            m_RenderTargets[renderTargetIndex] = renderTarget;
        }

        /// <summary>
        /// Clears nothing; every argument is ignored.
        /// </summary>
        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void Clear(ClearOptions options, Vector4 color, float depth, int stencil)
        {
        }

        /// <summary>
        /// Draws nothing and checks nothing: where XNA throws if no vertex buffer or declaration is
        /// set, these calls simply return.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
            int numVertices, int startIndex, int primitiveCount)
        {
        }
    }

    /// <summary>Render states: kept as set, read by no one.</summary>
    public class RenderState
    {
        internal RenderState()
        {
            AlphaBlendOperation = BlendFunction.Add;
            AlphaFunction = CompareFunction.Always;
            ColorWriteChannels = ColorWriteChannels.All;
            CullMode = CullMode.CullCounterClockwiseFace;
            DepthBufferEnable = true;
            DepthBufferWriteEnable = true;
            SourceBlend = Blend.One;
            DestinationBlend = Blend.Zero;
            FillMode = FillMode.Solid;
        }

        public bool AlphaBlendEnable { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public bool AlphaTestEnable { get; set; }
        public ColorWriteChannels ColorWriteChannels { get; set; }
        public CullMode CullMode { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public Blend DestinationBlend { get; set; }
        public FillMode FillMode { get; set; }
        public int ReferenceAlpha { get; set; }
        public bool SeparateAlphaBlendEnabled { get; set; }
        public Blend SourceBlend { get; set; }
    }

    public class SamplerState
    {
        internal SamplerState()
        {
            MinFilter = TextureFilter.Point;
            MagFilter = TextureFilter.Point;
            MipFilter = TextureFilter.None;
        }

        public TextureFilter MinFilter { get; set; }
        public TextureFilter MagFilter { get; set; }
        public TextureFilter MipFilter { get; set; }
    }

    public class SamplerStateCollection
    {
        private readonly SamplerState[] m_States = new SamplerState[16];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < m_States.Length; i++)
                m_States[i] = new SamplerState();
        }

        public SamplerState this[int index]
        {
            get { return m_States[index]; }
        }
    }

    /// <summary>Texture slots (pixel or vertex textures); what is set is kept.</summary>
    public class TextureCollection
    {
        private readonly Texture[] m_Textures = new Texture[16];

        internal TextureCollection()
        {
        }

        public Texture this[int index]
        {
            get { return m_Textures[index]; }
            set { m_Textures[index] = value; }
        }
    }

    public class VertexStream
    {
        internal VertexStream()
        {
        }

        internal VertexBuffer m_VertexBuffer;
        internal int m_OffsetInBytes;
        internal int m_VertexStride;

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            m_VertexBuffer = vb;
            m_OffsetInBytes = offsetInBytes;
            m_VertexStride = vertexStride;
        }
    }

    public class VertexStreamCollection
    {
        private readonly VertexStream[] m_Streams = new VertexStream[16];

        internal VertexStreamCollection()
        {
            for (int i = 0; i < m_Streams.Length; i++)
                m_Streams[i] = new VertexStream();
        }

        public VertexStream this[int index]
        {
            get { return m_Streams[index]; }
        }
    }
}
