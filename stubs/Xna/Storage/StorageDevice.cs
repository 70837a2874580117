// Stands in for XNA 3.1: Microsoft.Xna.Framework.Storage.StorageDevice (containers are folders on disk).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        /// <summary>
        /// Environment variable that, when set, names the folder holding the containers.
        /// </summary>
        internal const string RootVariable = "XNA_STORAGE_ROOT";

        internal StorageDevice()
        {
        }

        /// <summary>
        /// The container is the folder RootFolder/titleName, created if missing, so what is
        /// written there survives a restart.
        /// </summary>
        public StorageContainer OpenContainer(string titleName)
        {
            if (string.IsNullOrEmpty(titleName))
            {
                throw new ArgumentNullException("titleName");
            }
            string path = System.IO.Path.Combine(RootFolder(), titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }

        /// <summary>
        /// $XNA_STORAGE_ROOT when set, else XnaStorage under the user's local application data.
        /// </summary>
        internal static string RootFolder()
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (!string.IsNullOrEmpty(root))
            {
                return System.IO.Path.GetFullPath(root);
            }
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            if (string.IsNullOrEmpty(local))
            {
                local = System.IO.Path.GetTempPath();
            }
            return System.IO.Path.Combine(local, "XnaStorage");
        }
    }
}
