// Stands in for XACT in XNA 3.1: Microsoft.Xna.Framework.Audio.WaveBank (no file read; prepared at once).
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public class WaveBank : IDisposable
    {

        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
            if (audioEngine == null)
            {
                throw new ArgumentNullException("audioEngine");
            }
            if (nonStreamingWaveBankFilename == null)
            {
                throw new ArgumentNullException("nonStreamingWaveBankFilename");
            }
        }

        /// <summary>
        /// Streaming wave bank; offset and packet size are accepted.
        /// </summary>
        public WaveBank(AudioEngine audioEngine, string streamingWaveBankFilename, int offset, short packetsize)
            : this(audioEngine, streamingWaveBankFilename)
        {
        }

        public bool IsPrepared
        {
            get { return true; }
        }

        public void Dispose()
        {
        }
    }
}
