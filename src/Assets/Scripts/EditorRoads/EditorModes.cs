namespace Assets.Scripts.EditorRoads
{
    /// <summary>
    /// The values GridStateRepository.load compares the EditorMode pref (EditorModeManager's constants) with: DrawStreets = 1
    /// is ADD_TRAFFIC_SIGNS, DrawTrafficSigns EDIT_PATHS, EvaluateMap EDIT_CROSSINGS, PlayGame PLAY, PlayerGame EDIT_TRAFFIC_LIGHTS.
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
