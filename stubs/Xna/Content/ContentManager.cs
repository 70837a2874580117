// Stands in for XNA 3.1: Microsoft.Xna.Framework.Content.ContentManager (no .xnb files: each asset
// is a placeholder built from its entry in the content list, RootDirectory/content.txt).
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private readonly object m_Lock = new object();
        private readonly Dictionary<string, object> m_LoadedAssets = new Dictionary<string, object>();
        private string m_RootDirectory = string.Empty;
        private ContentList m_List;

        public ContentManager(IServiceProvider serviceProvider)
        {
            // Placeholders need no graphics device, so nothing is asked of the services.
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");
        }

        /// <summary>Where the content list is; a relative path is taken from the application's folder.</summary>
        public string RootDirectory
        {
            get { return m_RootDirectory; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                lock (m_Lock)
                {
                    m_RootDirectory = value;
                    m_List = null;
                }
            }
        }

        /// <summary>
        /// Builds the asset from its list entry the first time, and gives the same object again for
        /// the same name after that. Names match whatever their case and slashes.
        /// </summary>
        public virtual T Load<T>(string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
                throw new ArgumentNullException("assetName");

            string key = ContentList.Key(assetName);
            lock (m_Lock)
            {
                object asset;
                if (!m_LoadedAssets.TryGetValue(key, out asset))
                {
                    if (m_List == null)
                        m_List = ContentList.Read(Path.Combine(AppContext.BaseDirectory, m_RootDirectory, ContentList.FileName));
                    ContentList.Entry entry = m_List.Find(key);
                    if (entry == null)
                        throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
                    if (!typeof(T).IsAssignableFrom(entry.AssetType))
                        throw WrongType(assetName, entry.AssetType, typeof(T));
                    asset = entry.Build(this, assetName);
                    m_LoadedAssets.Add(key, asset);
                }
                if (!(asset is T))
                    throw WrongType(assetName, asset.GetType(), typeof(T));
                return (T)asset;
            }
        }

        private static ContentLoadException WrongType(string assetName, Type actual, Type asked)
        {
            return new ContentLoadException("Error loading \"" + assetName + "\". File contains " + actual.FullName +
                " but trying to load as " + asked.FullName + ".");
        }
    }
}
