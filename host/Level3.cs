namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 3, edit paths: the lane edges of the map and the path editor's HUD.</summary>
        static void BuildLevel3()
        {
            EditorParts e = EditorScene();
            SignIcons();
            PathEditor(e);
        }
    }
}
