namespace fenvoTo
{
#if WINDOWS || XBOX
    static class Program
    {
        private static Game1 game = new Game1();

        public static Game1 GetGame()
        {
            return game;
        }
        static void Main( string[] args )
        {
            game.Run();
        }
    }
#endif
}
