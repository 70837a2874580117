// Stands in for XACT in XNA 3.1: Microsoft.Xna.Framework.Audio.Cue (silent; keeps the state the game sets and reads back).
//
// A new cue is prepared. Play makes it playing until Stop (no sound ever ends by itself); Pause and
// Resume toggle IsPaused while it stays playing; Stop leaves it stopped. Variables keep what is set.
// Calls on a disposed cue are ignored.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public sealed class Cue : IDisposable
    {
        private readonly string name;
        private readonly Dictionary<string, float> variables = new Dictionary<string, float>(StringComparer.Ordinal);
        private bool played;
        private bool playing;
        private bool paused;
        private bool stopped;
        private bool disposed;

        internal Cue(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public bool IsPrepared
        {
            get { lock (variables) { return !played && !disposed; } }
        }

        public bool IsPlaying
        {
            get { lock (variables) { return playing; } }
        }

        public bool IsPaused
        {
            get { lock (variables) { return paused; } }
        }

        public bool IsStopped
        {
            get { lock (variables) { return stopped; } }
        }

        public void Play()
        {
            lock (variables)
            {
                if (disposed)
                {
                    return;
                }
                played = true;
                playing = true;
                paused = false;
                stopped = false;
            }
        }

        public void Pause()
        {
            lock (variables)
            {
                if (playing)
                {
                    paused = true;
                }
            }
        }

        public void Resume()
        {
            lock (variables)
            {
                paused = false;
            }
        }

        public void Stop(AudioStopOptions options)
        {
            lock (variables)
            {
                playing = false;
                paused = false;
                stopped = true;
            }
        }

        public void Apply3D(AudioListener listener, AudioEmitter emitter)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }
            if (emitter == null)
            {
                throw new ArgumentNullException("emitter");
            }
        }

        public void SetVariable(string name, float value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            lock (variables)
            {
                variables[name] = value;
            }
        }

        /// <summary>
        /// The value last set for the name, or 0.
        /// </summary>
        public float GetVariable(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            lock (variables)
            {
                float value;
                return variables.TryGetValue(name, out value) ? value : 0.0f;
            }
        }

        public void Dispose()
        {
            lock (variables)
            {
                disposed = true;
                playing = false;
                paused = false;
                stopped = true;
            }
        }
    }
}
