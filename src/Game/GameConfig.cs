namespace Game
{
    public static class GameConfig
    {
        /// <summary>
        /// The level a bubble game starts at until the player picks one.
        /// </summary>
        public static int bubbleGameStartLevel = 1;
    }
}
