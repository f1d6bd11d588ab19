namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 9, view events.</summary>
        static void BuildLevel9()
        {
            EditorScene(false);
        }
    }
}
