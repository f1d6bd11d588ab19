namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 4, edit crossings.</summary>
        static void BuildLevel4()
        {
            EditorScene();
            SignIcons();
        }
    }
}
