// Stands in for XNA 3.1: Microsoft.Xna.Framework.Input.Keyboard and KeyboardState (no keyboard: no key is ever down).
namespace Microsoft.Xna.Framework.Input
{
    public static class Keyboard
    {
        public static KeyboardState GetState()
        {
            return new KeyboardState();
        }
    }

    public struct KeyboardState
    {
        public bool IsKeyDown(Keys key)
        {
            return false;
        }

        public bool IsKeyUp(Keys key)
        {
            return true;
        }
    }
}
