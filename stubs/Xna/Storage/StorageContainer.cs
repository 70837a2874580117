// Stands in for XNA 3.1: Microsoft.Xna.Framework.Storage.StorageContainer (a folder on disk).
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageContainer : IDisposable
    {
        private readonly string path;

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The container's folder, without a trailing separator.
        /// </summary>
        public string Path
        {
            get { return path; }
        }

        public void Dispose()
        {
        }
    }
}
