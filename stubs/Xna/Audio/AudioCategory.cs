// Stands in for XACT in XNA 3.1: Microsoft.Xna.Framework.Audio.AudioCategory (a struct; its state lives in the engine, per name).
using System;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// Unlike XACT, a category here changes no sound: its methods only record volume and flags in
    /// the state that the engine keeps per name, which every copy of the struct shares.
    /// </summary>
    public struct AudioCategory : IEquatable<AudioCategory>
    {
        internal sealed class State
        {
            internal readonly string Name;
            internal float Volume = 1.0f;
            internal bool Paused;
            internal bool Stopped;

            internal State(string name)
            {
                Name = name;
            }
        }

        private readonly State state;

        internal AudioCategory(State state)
        {
            this.state = state;
        }

        public string Name
        {
            get { return state == null ? null : state.Name; }
        }

        /// <summary>Read-back of the last SetVolume (1 until set).</summary>
        internal float Volume
        {
            get { lock (state) { return state.Volume; } }
        }

        internal bool IsPaused
        {
            get { lock (state) { return state.Paused; } }
        }

        internal bool IsStopped
        {
            get { lock (state) { return state.Stopped; } }
        }

        public void SetVolume(float volume)
        {
            lock (state)
            {
                state.Volume = volume;
            }
        }

        public void Pause()
        {
            lock (state)
            {
                state.Paused = true;
            }
        }

        public void Resume()
        {
            lock (state)
            {
                state.Paused = false;
            }
        }

        /// <summary>
        /// The options are ignored.
        /// </summary>
        public void Stop(AudioStopOptions options)
        {
            lock (state)
            {
                state.Stopped = true;
                state.Paused = false;
            }
        }

        public bool Equals(AudioCategory other)
        {
            return state == other.state;
        }

        public override bool Equals(object obj)
        {
            return obj is AudioCategory && Equals((AudioCategory)obj);
        }

        public override int GetHashCode()
        {
            return state == null ? 0 : state.GetHashCode();
        }

        public static bool operator ==(AudioCategory left, AudioCategory right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(AudioCategory left, AudioCategory right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
