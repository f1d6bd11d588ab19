namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 6, traffic lights.</summary>
        static void BuildLevel6()
        {
            EditorScene();
        }
    }
}
