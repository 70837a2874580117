// Stands in for XNA 3.1: Microsoft.Xna.Framework.Input.GamePad (pad One is connected and driven by the stdin script; Two-Four are not connected).
namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            if (playerIndex != PlayerIndex.One)
            {
                return new GamePadState(false, 0);
            }
            return new GamePadState(true, GamePadScript.Current);
        }

        /// <summary>
        /// Accepted and ignored; answers whether the pad is connected.
        /// </summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return playerIndex == PlayerIndex.One;
        }
    }
}
