namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 5, play (the traffic preview).</summary>
        static void BuildLevel5()
        {
            EditorScene(false);
            SignIcons();
        }
    }
}
