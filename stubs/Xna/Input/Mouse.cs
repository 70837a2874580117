// Stands in for XNA 3.1: Microsoft.Xna.Framework.Input.Mouse and MouseState (no mouse: the cursor stays where SetPosition put it, buttons up).
namespace Microsoft.Xna.Framework.Input
{
    public static class Mouse
    {
        private static readonly object sync = new object();
        private static int x;
        private static int y;

        /// <summary>
        /// Returns the last SetPosition values, (0, 0) before any call; XNA reads the real cursor.
        /// </summary>
        public static MouseState GetState()
        {
            lock (sync)
            {
                return new MouseState(x, y);
            }
        }

        public static void SetPosition(int x, int y)
        {
            lock (sync)
            {
                Mouse.x = x;
                Mouse.y = y;
            }
        }
    }

    public struct MouseState
    {
        private readonly int x;
        private readonly int y;

        internal MouseState(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }

        /// <summary>
        /// Always released, unlike XNA, which reports the real mouse's buttons.
        /// </summary>
        public ButtonState LeftButton
        {
            get { return ButtonState.Released; }
        }

        public ButtonState RightButton
        {
            get { return ButtonState.Released; }
        }
    }
}
