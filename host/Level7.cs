namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 7, environment and objectives.</summary>
        static void BuildLevel7()
        {
            EditorScene();
        }
    }
}
