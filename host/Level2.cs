namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 2, traffic signs.</summary>
        static void BuildLevel2()
        {
            EditorScene();
        }
    }
}
