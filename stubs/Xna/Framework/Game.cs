// Stands in for XNA 3.1: Microsoft.Xna.Framework.Game (a headless loop at about 60 frames a second on the calling thread).
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        private static readonly TimeSpan FrameTime = TimeSpan.FromTicks(166667);

        private readonly GameServiceContainer services = new GameServiceContainer();
        private readonly GameComponentCollection components;
        private volatile bool exitRequested;
        private bool initialized;

        internal GraphicsDeviceManager graphicsDeviceManager;

        public Game()
        {
            components = new GameComponentCollection(this);
            Content = new ContentManager(services);
            IsFixedTimeStep = true;
            TargetElapsedTime = FrameTime;
        }

        public GameServiceContainer Services
        {
            get { return services; }
        }

        public GameComponentCollection Components
        {
            get { return components; }
        }

        public ContentManager Content { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceManager == null ? null : graphicsDeviceManager.GraphicsDevice; }
        }

        public bool IsFixedTimeStep { get; set; }

        public TimeSpan TargetElapsedTime { get; set; }

        /// <summary>
        /// Makes the device, initializes, then runs Update and Draw in turn about 60 times a second
        /// until Exit is called. Each frame advances the pad script once and writes the frame's text.
        /// </summary>
        public void Run()
        {
            if (graphicsDeviceManager != null)
            {
                graphicsDeviceManager.CreateDevice();
            }

            Initialize();
            initialized = true;

            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan lastReal = TimeSpan.Zero;
            TimeSpan totalGame = TimeSpan.Zero;
            TimeSpan nextFrame = TimeSpan.Zero;

            while (!exitRequested)
            {
                GamePadScript.Tick();

                TimeSpan nowReal = clock.Elapsed;
                TimeSpan elapsedReal = nowReal - lastReal;
                lastReal = nowReal;
                TimeSpan elapsedGame = IsFixedTimeStep ? TargetElapsedTime : elapsedReal;
                totalGame += elapsedGame;
                bool runningSlowly = IsFixedTimeStep && elapsedReal > TargetElapsedTime + TargetElapsedTime;

                GameTime gameTime = new GameTime(nowReal, elapsedReal, totalGame, elapsedGame, runningSlowly);

                Update(gameTime);
                if (exitRequested)
                {
                    break;
                }
                Draw(gameTime);
                SpriteBatch.EndFrame();

                // Keep to about 60 frames a second; a late frame starts the next one at once.
                nextFrame += FrameTime;
                TimeSpan now = clock.Elapsed;
                if (nextFrame < now)
                {
                    nextFrame = now;
                }
                // Each pass runs exactly one Update and one Draw, and the wait always uses
                // FrameTime, whatever TargetElapsedTime and IsFixedTimeStep say; XNA paces a fixed
                // step by TargetElapsedTime and calls Update more than once to catch up.
                WaitUntil(clock, nextFrame);
            }

            UnloadContent();
        }

        private static void WaitUntil(Stopwatch clock, TimeSpan when)
        {
            while (true)
            {
                TimeSpan left = when - clock.Elapsed;
                if (left <= TimeSpan.Zero)
                {
                    return;
                }
                if (left.TotalMilliseconds > 2.0)
                {
                    Thread.Sleep((int)(left.TotalMilliseconds - 1.0));
                }
                else
                {
                    Thread.Yield();
                }
            }
        }

        public void Exit()
        {
            exitRequested = true;
        }

        /// <summary>
        /// Initializes the components added so far, then loads content.
        /// </summary>
        protected virtual void Initialize()
        {
            IGameComponent[] current = new IGameComponent[components.Count];
            components.CopyTo(current, 0);
            foreach (IGameComponent component in current)
            {
                component.Initialize();
            }

            if (GraphicsDevice != null)
            {
                LoadContent();
            }
        }

        internal void ComponentAdded(IGameComponent component)
        {
            // As in XNA, a component added after Initialize is initialized at once.
            if (initialized)
            {
                component.Initialize();
            }
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Updates the enabled components.
        /// </summary>
        protected virtual void Update(GameTime gameTime)
        {
            IGameComponent[] current = new IGameComponent[components.Count];
            components.CopyTo(current, 0);
            foreach (IGameComponent component in current)
            {
                // Only GameComponent instances are updated, in the order they were added; XNA
                // updates every IUpdateable, sorted by UpdateOrder.
                GameComponent updateable = component as GameComponent;
                if (updateable != null && updateable.Enabled)
                {
                    updateable.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Empty here, so no component is ever drawn; XNA's Draw draws the visible drawable
        /// components in DrawOrder.
        /// </summary>
        protected virtual void Draw(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (IGameComponent component in components)
                {
                    IDisposable disposable = component as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
        }
    }
}
