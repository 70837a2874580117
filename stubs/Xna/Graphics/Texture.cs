// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.Texture, Texture2D, RenderTarget2D and DepthStencilBuffer.
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture
    {
        internal Texture()
        {
        }
    }

    /// <summary>
    /// A texture that keeps its size, format and data: SetData stores the bytes of each mip level,
    /// GetData gives back what is stored (zeros where nothing was stored).
    /// </summary>
    public class Texture2D : Texture
    {
        private readonly object m_Lock = new object();
        private readonly byte[][] m_Levels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            TextureUsage usage, SurfaceFormat format)
        {
            if (width <= 0)
                throw new ArgumentOutOfRangeException("width");
            if (height <= 0)
                throw new ArgumentOutOfRangeException("height");
            if (numberLevels < 0)
                throw new ArgumentOutOfRangeException("numberLevels");

            // 0 levels asks for the full chain down to 1x1.
            int fullChain = 1;
            for (int size = Math.Max(width, height); size > 1; size /= 2)
                fullChain++;
            if (numberLevels == 0 || numberLevels > fullChain)
                numberLevels = fullChain;

            Width = width;
            Height = height;
            LevelCount = numberLevels;
            Format = format;
            m_Levels = new byte[numberLevels][];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int LevelCount { get; private set; }
        public SurfaceFormat Format { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            if (data == null)
                throw new ArgumentNullException("data");
            SetData(0, null, data, 0, data.Length, SetDataOptions.None);
        }

        /// <summary>
        /// Stores elementCount elements from startIndex into a level: from its start when rect is
        /// null, else row by row into the rectangle (the element type's size taken as one texel).
        /// </summary>
        public void SetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount,
            SetDataOptions options) where T : struct
        {
            CheckArguments(level, data, startIndex, elementCount);
            lock (m_Lock)
            {
                if (!rect.HasValue)
                {
                    ByteStore.Write(ref m_Levels[level], 0, data, startIndex, elementCount);
                    return;
                }

                Rectangle r = rect.Value;
                int levelWidth = Math.Max(1, Width >> level);
                int texelSize = Unsafe.SizeOf<T>();
                int written = 0;
                for (int row = 0; row < r.Height && written < elementCount; row++)
                {
                    int count = Math.Min(r.Width, elementCount - written);
                    int byteOffset = ((r.Y + row) * levelWidth + r.X) * texelSize;
                    ByteStore.Write(ref m_Levels[level], byteOffset, data, startIndex + written, count);
                    written += count;
                }
            }
        }

        /// <summary>Fills the whole array from level 0, from the start of the stored bytes.</summary>
        public void GetData<T>(T[] data) where T : struct
        {
            if (data == null)
                throw new ArgumentNullException("data");
            lock (m_Lock)
            {
                ByteStore.Read(m_Levels[0], 0, data, 0, data.Length);
            }
        }

        private void CheckArguments<T>(int level, T[] data, int startIndex, int elementCount)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (level < 0 || level >= LevelCount)
                throw new ArgumentOutOfRangeException("level");
            if (startIndex < 0 || elementCount < 0 || startIndex + elementCount > data.Length)
                throw new ArgumentOutOfRangeException("elementCount");
        }
    }

    /// <summary>A render target; nothing is ever drawn into it, so its texture holds what was stored in it.</summary>
    public class RenderTarget2D
    {
        private readonly Texture2D m_Texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format, RenderTargetUsage usage)
        {
            m_Texture = new Texture2D(graphicsDevice, width, height, numberLevels, TextureUsage.None, format);
        }

        public Texture2D GetTexture()
        {
            return m_Texture;
        }
    }

    public class DepthStencilBuffer
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
        {
        }
    }
}
