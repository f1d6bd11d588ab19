namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 4, edit crossings: the static lane edges, the connections of each crossing and their filters.</summary>
        static void BuildLevel4()
        {
            EditorParts e = EditorScene();
            SignIcons();
            CrossingEditor(e);
        }
    }
}
