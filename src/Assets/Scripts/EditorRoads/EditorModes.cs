namespace Assets.Scripts.EditorRoads
{
    /// <summary>
    /// The editor modes a map is loaded for, as the EditorMode pref holds them
    /// (EditorModeManager's constants; mode 0 is handled before them).
    /// </summary>
    public enum EditorModes
    {
        DrawStreets = 1,
        DrawTrafficSigns,
        EvaluateMap,
        PlayGame,
        PlayerGame
    }
}
