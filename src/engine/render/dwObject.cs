/*
 * Serves as the base class that TerrianAreaLOD derives from, and gives it a per-frame Update hook
 * that does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace fenvoTo.engine.render
{
    public class dwObject
    {
        public void Update(GameTime gameTime)
        {
        }
    }
}
