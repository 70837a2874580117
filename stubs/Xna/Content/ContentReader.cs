// Stands in for XNA 3.1: Microsoft.Xna.Framework.Content.ContentReader (it reads the arguments a
// content list line gives a type reader, one word or "quoted phrase" at a time, not an .xnb stream).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework.Content
{
    public sealed class ContentReader
    {
        private readonly string[] m_Arguments;
        private int m_Next;

        internal ContentReader(ContentManager contentManager, string assetName, string[] arguments)
        {
            ContentManager = contentManager;
            AssetName = assetName;
            m_Arguments = arguments;
        }

        public ContentManager ContentManager { get; private set; }
        public string AssetName { get; private set; }

        public string ReadString()
        {
            if (m_Next >= m_Arguments.Length)
                throw new ContentLoadException("Error loading \"" + AssetName + "\". The content list gives too few reader arguments.");
            return m_Arguments[m_Next++];
        }

        public int ReadInt32()
        {
            return int.Parse(ReadString(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public float ReadSingle()
        {
            return float.Parse(ReadString(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
