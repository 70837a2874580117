// Stands in for XNA 3.1: Microsoft.Xna.Framework.Input.GamePadState.
namespace Microsoft.Xna.Framework.Input
{
    public struct GamePadState
    {
        private readonly bool connected;
        private readonly Buttons held;

        internal GamePadState(bool connected, Buttons held)
        {
            this.connected = connected;
            this.held = held;
        }

        public bool IsConnected
        {
            get { return connected; }
        }

        public GamePadButtons Buttons
        {
            get { return new GamePadButtons(held); }
        }

        public GamePadDPad DPad
        {
            get { return new GamePadDPad(held); }
        }

        public GamePadThumbSticks ThumbSticks
        {
            get { return new GamePadThumbSticks(held); }
        }

        public GamePadTriggers Triggers
        {
            get { return new GamePadTriggers(held); }
        }

        public bool IsButtonDown(Buttons button)
        {
            return button != 0 && (held & button) == button;
        }

        public bool IsButtonUp(Buttons button)
        {
            return !IsButtonDown(button);
        }
    }
}
