// Stands in for XNA 3.1: Microsoft.Xna.Framework.GameComponent.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameComponent : IGameComponent, IDisposable
    {
        private readonly Game game;

        public GameComponent(Game game)
        {
            this.game = game;
            Enabled = true;
        }

        public Game Game
        {
            get { return game; }
        }

        /// <summary>
        /// Raises no EnabledChanged event here, unlike XNA.
        /// </summary>
        public bool Enabled { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
