// Stands in for XACT in XNA 3.1: Microsoft.Xna.Framework.Audio.AudioEngine (no sound, no file read; keeps each category's state by name).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public class AudioEngine : IDisposable
    {
        private readonly Dictionary<string, AudioCategory.State> categories = new Dictionary<string, AudioCategory.State>(StringComparer.Ordinal);

        /// <summary>
        /// The settings file is not opened.
        /// </summary>
        public AudioEngine(string settingsFile)
        {
            if (settingsFile == null)
            {
                throw new ArgumentNullException("settingsFile");
            }
        }

        /// <summary>
        /// Any name is accepted; the same name always reaches the same state.
        /// </summary>
        public AudioCategory GetCategory(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            lock (categories)
            {
                AudioCategory.State state;
                if (!categories.TryGetValue(name, out state))
                {
                    state = new AudioCategory.State(name);
                    categories.Add(name, state);
                }
                return new AudioCategory(state);
            }
        }

        public void Update()
        {
        }

        public void Dispose()
        {
        }
    }
}
