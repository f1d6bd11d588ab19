namespace Host
{
    public static partial class Levels
    {
        /// <summary>
        /// Level 9, view events: the map standing as in play (SimulationBuilder in events mode, seen from above by the
        /// flying camera), the players of the map, their sessions and the replay of the picked session.
        /// </summary>
        static void BuildLevel9()
        {
            // The editor scene is built first, the traffic stands on it, and the replay comes
            // last.
            EditorParts e = EditorScene(false, true);
            Traffic(e, false, true);
            Replay(e);
        }
    }
}
