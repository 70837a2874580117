// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.PresentationParameters, GraphicsAdapter, DisplayMode and Viewport.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>The back buffer the device is made with; its size becomes the viewport.</summary>
    public class PresentationParameters
    {
        public PresentationParameters()
        {
            BackBufferWidth = 800;
            BackBufferHeight = 600;
            BackBufferFormat = SurfaceFormat.Color;
            MultiSampleType = MultiSampleType.None;
            MultiSampleQuality = 0;
            EnableAutoDepthStencil = true;
            AutoDepthStencilFormat = DepthFormat.Depth24;
        }

        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
    }

    public class DisplayMode
    {
        /// <summary>
        /// This display mode holds only a format, while XNA's DisplayMode also gives width, height
        /// and refresh rate.
        /// </summary>
        internal DisplayMode(SurfaceFormat format)
        {
            Format = format;
        }

        public SurfaceFormat Format { get; private set; }
    }

    /// <summary>The one (imaginary) adapter; its display mode is 32-bit colour.</summary>
    public class GraphicsAdapter
    {
        private static readonly GraphicsAdapter s_Default = new GraphicsAdapter();
        /// <summary>
        /// The format is always Color here, while XNA reports the desktop's actual mode.
        /// </summary>
        private readonly DisplayMode m_Mode = new DisplayMode(SurfaceFormat.Color);

        private GraphicsAdapter()
        {
        }

        public static GraphicsAdapter DefaultAdapter
        {
            get { return s_Default; }
        }

        public DisplayMode CurrentDisplayMode
        {
            get { return m_Mode; }
        }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
