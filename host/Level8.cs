namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 8, the editor's game: the map's traffic (game mode) around the player's bike.</summary>
        static void BuildLevel8()
        {
            EditorParts e = GameScene();
            Traffic(e, true);
            Generator(PlayerBike(), true);
        }
    }
}
