// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.VertexBuffer, IndexBuffer, VertexDeclaration and VertexElement.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// What XNA's buffers share (GraphicsResource there): data kept as bytes; SetData stores,
    /// GetData gives back (zeros where nothing was stored).
    /// </summary>
    public abstract class GraphicsResource
    {
        private readonly object m_Lock = new object();
        private byte[] m_Data;

        internal int m_SizeInBytes;

        public void SetData<T>(T[] data) where T : struct
        {
            if (data == null)
                throw new ArgumentNullException("data");
            lock (m_Lock)
            {
                // Nothing is checked against m_SizeInBytes: the store grows to fit any amount
                // written, where XNA rejects data larger than the buffer.
                ByteStore.Write(ref m_Data, 0, data, 0, data.Length);
            }
        }

        public void GetData<T>(T[] data) where T : struct
        {
            if (data == null)
                throw new ArgumentNullException("data");
            lock (m_Lock)
            {
                // Asking for more than was written gives zeros here rather than an error.
                ByteStore.Read(m_Data, 0, data, 0, data.Length);
            }
        }
    }

    public class VertexBuffer : GraphicsResource
    {
        /// <summary>
        /// The device and usage are ignored; XNA throws on a null graphicsDevice.
        /// </summary>
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
            if (sizeInBytes <= 0)
                throw new ArgumentOutOfRangeException("sizeInBytes");
            m_SizeInBytes = sizeInBytes;
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
        {
            if (indexType == null)
                throw new ArgumentNullException("indexType");
            if (elementCount <= 0)
                throw new ArgumentOutOfRangeException("elementCount");
            m_SizeInBytes = Marshal.SizeOf(indexType) * elementCount;
        }
    }

    public class VertexDeclaration
    {
        internal readonly VertexElement[] m_Elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            if (elements == null)
                throw new ArgumentNullException("elements");
            m_Elements = (VertexElement[])elements.Clone();
        }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            m_Stream = stream;
            m_Offset = offset;
            m_Format = elementFormat;
            m_Method = elementMethod;
            m_Usage = elementUsage;
            m_UsageIndex = usageIndex;
        }

        internal short m_Stream;
        internal short m_Offset;
        internal VertexElementFormat m_Format;
        internal VertexElementMethod m_Method;
        internal VertexElementUsage m_Usage;
        internal byte m_UsageIndex;
    }

    /// <summary>Byte storage shared by textures and buffers; element size comes from the element type.</summary>
    internal static class ByteStore
    {
        /// <summary>Copies data[start, start + count) to store at byteOffset, growing store to fit.</summary>
        internal static void Write<T>(ref byte[] store, int byteOffset, T[] data, int start, int count) where T : struct
        {
            ReadOnlySpan<byte> source = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, start, count));
            int end = byteOffset + source.Length;
            if (store == null || store.Length < end)
                Array.Resize(ref store, end);
            source.CopyTo(store.AsSpan(byteOffset));
        }

        /// <summary>Fills data[start, start + count) from store at byteOffset; what store lacks reads as zero.</summary>
        internal static void Read<T>(byte[] store, int byteOffset, T[] data, int start, int count) where T : struct
        {
            Span<byte> target = MemoryMarshal.AsBytes(new Span<T>(data, start, count));
            int available = 0;
            if (store != null)
                available = Math.Max(0, Math.Min(target.Length, store.Length - byteOffset));
            if (available > 0)
                new ReadOnlySpan<byte>(store, byteOffset, available).CopyTo(target);
            target.Slice(available).Clear();
        }
    }
}
