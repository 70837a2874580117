// Stands in for XNA 3.1: Microsoft.Xna.Framework.GameComponentCollection.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
        private readonly Game game;

        internal GameComponentCollection(Game game)
        {
            this.game = game;
        }

        protected override void InsertItem(int index, IGameComponent item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (IndexOf(item) >= 0)
            {
                throw new ArgumentException("The component is already in the collection.");
            }
            base.InsertItem(index, item);
            // XNA raises a ComponentAdded event here; this stub calls the game directly and gives
            // no notice on removal.
            game.ComponentAdded(item);
        }

        protected override void SetItem(int index, IGameComponent item)
        {
            throw new NotSupportedException();
        }
    }
}
