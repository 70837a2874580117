// Stands in for XNA 3.1: Microsoft.Xna.Framework.Audio.SoundEffect and SoundEffectInstance (the game only names them).
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public sealed class SoundEffect : IDisposable
    {
        internal SoundEffect()
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class SoundEffectInstance : IDisposable
    {
        internal SoundEffectInstance()
        {
        }

        public void Dispose()
        {
        }
    }
}
