// Stands in for XACT in XNA 3.1: Microsoft.Xna.Framework.Audio.SoundBank (no file read; any cue name is accepted).
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public class SoundBank : IDisposable
    {

        public SoundBank(AudioEngine audioEngine, string filename)
        {
            if (audioEngine == null)
            {
                throw new ArgumentNullException("audioEngine");
            }
            if (filename == null)
            {
                throw new ArgumentNullException("filename");
            }
        }

        /// <summary>
        /// A new, prepared cue on every call.
        /// </summary>
        public Cue GetCue(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            return new Cue(name);
        }

        /// <summary>
        /// Plays a new cue that the caller never sees (fire and forget).
        /// </summary>
        public void PlayCue(string name)
        {
            GetCue(name).Play();
        }

        public void Dispose()
        {
        }
    }
}
