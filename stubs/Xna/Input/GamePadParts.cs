// Stands in for XNA 3.1: Microsoft.Xna.Framework.Input.GamePadButtons, GamePadDPad, GamePadThumbSticks and GamePadTriggers.
namespace Microsoft.Xna.Framework.Input
{
    public struct GamePadButtons
    {
        private readonly Buttons held;

        internal GamePadButtons(Buttons held)
        {
            this.held = held;
        }

        public ButtonState A { get { return Get(Buttons.A); } }
        public ButtonState B { get { return Get(Buttons.B); } }
        public ButtonState X { get { return Get(Buttons.X); } }
        public ButtonState Y { get { return Get(Buttons.Y); } }
        public ButtonState Back { get { return Get(Buttons.Back); } }
        public ButtonState Start { get { return Get(Buttons.Start); } }
        public ButtonState LeftShoulder { get { return Get(Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return Get(Buttons.RightShoulder); } }
        public ButtonState LeftStick { get { return Get(Buttons.LeftStick); } }
        public ButtonState RightStick { get { return Get(Buttons.RightStick); } }

        private ButtonState Get(Buttons button)
        {
            return (held & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    public struct GamePadDPad
    {
        private readonly Buttons held;

        internal GamePadDPad(Buttons held)
        {
            this.held = held;
        }

        public ButtonState Up { get { return Get(Buttons.DPadUp); } }
        public ButtonState Down { get { return Get(Buttons.DPadDown); } }
        public ButtonState Left { get { return Get(Buttons.DPadLeft); } }
        public ButtonState Right { get { return Get(Buttons.DPadRight); } }

        private ButtonState Get(Buttons button)
        {
            return (held & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    /// <summary>
    /// A stick named in the script is pushed fully over; Y is positive up, as in XNA.
    /// </summary>
    public struct GamePadThumbSticks
    {
        private readonly Buttons held;

        internal GamePadThumbSticks(Buttons held)
        {
            this.held = held;
        }

        public Vector2 Left
        {
            get { return Stick(Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight, Buttons.LeftThumbstickUp, Buttons.LeftThumbstickDown); }
        }

        public Vector2 Right
        {
            get { return Stick(Buttons.RightThumbstickLeft, Buttons.RightThumbstickRight, Buttons.RightThumbstickUp, Buttons.RightThumbstickDown); }
        }

        /// <summary>
        /// Each axis is only -1, 0 or 1, and a diagonal has length about 1.41. XNA's sticks report
        /// analog values.
        /// </summary>
        private Vector2 Stick(Buttons left, Buttons right, Buttons up, Buttons down)
        {
            float x = 0.0f;
            float y = 0.0f;
            if ((held & right) != 0) x += 1.0f;
            if ((held & left) != 0) x -= 1.0f;
            if ((held & up) != 0) y += 1.0f;
            if ((held & down) != 0) y -= 1.0f;
            return new Vector2(x, y);
        }
    }

    public struct GamePadTriggers
    {
        private readonly Buttons held;

        internal GamePadTriggers(Buttons held)
        {
            this.held = held;
        }

        public float Left
        {
            // The triggers read only 0 or 1, while XNA's triggers are analog from 0 to 1.
            get { return (held & Buttons.LeftTrigger) != 0 ? 1.0f : 0.0f; }
        }

        public float Right
        {
            get { return (held & Buttons.RightTrigger) != 0 ? 1.0f : 0.0f; }
        }
    }
}
