using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 8, the editor's game: the ride on the player's bike through the map's traffic (game mode).</summary>
        static void BuildLevel8()
        {
            EditorParts e = GameScene();
            GameObject bike = PlayerBike();
            Ride(e, bike);
            Traffic(e, true);
            Telemetry(e, bike, Generator(bike, true));
        }
    }
}
