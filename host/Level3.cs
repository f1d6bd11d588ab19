namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 3, edit paths.</summary>
        static void BuildLevel3()
        {
            EditorScene();
            SignIcons();
        }
    }
}
