namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 8, the editor's game: the ride on the player's bike through the map's traffic (game mode).</summary>
        static void BuildLevel8()
        {
            // The game mode is built entirely by GameLevel; this level adds nothing of its own.
            GameLevel();
        }
    }
}
