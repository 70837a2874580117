// Stands in for XNA 3.1: Microsoft.Xna.Framework.Content.ContentTypeReader and ContentTypeReader<T>.
using System;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Makes one kind of object for the ContentManager, which finds the reader by its type name (as
    /// XNA does). Here the reader gets its data from the content list rather than an .xnb stream.
    /// </summary>
    public abstract class ContentTypeReader
    {
        protected ContentTypeReader(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; private set; }

        protected internal abstract object Read(ContentReader input, object existingInstance);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        protected ContentTypeReader()
            : base(typeof(T))
        {
        }

        protected internal override object Read(ContentReader input, object existingInstance)
        {
            return Read(input, existingInstance == null ? default(T) : (T)existingInstance);
        }

        protected internal abstract T Read(ContentReader input, T existingInstance);
    }
}
