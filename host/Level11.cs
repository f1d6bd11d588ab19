using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>
        /// Level 11, the player's game: the ride on the player's bike through the map's traffic (game mode), and the connection
        /// warning that sends the player back to the menu when the server cannot be reached.
        /// </summary>
        static void BuildLevel11()
        {
            ConnectionWarning(GameLevel());
        }

        /// <summary>The ConnectionState: a warning sign and its message on the HUD, hidden while the server answers.</summary>
        static void ConnectionWarning(EditorParts e)
        {
            GameObject bar = HudBar("ConnectionBar", e.HudCamera.transform, HUDAnchor.upCenter);
            GameObject sign = Make.Obj("ConnectionWarning", bar.transform, 0, -0.5f, 0);
            sign.AddComponent<MeshFilter>();
            MeshRenderer icon = sign.AddComponent<MeshRenderer>();
            icon.sharedMaterial = Make.Material("ConnectionWarning", Color.red);
            TextMesh message = Make.Text("ConnectionMessage", bar.transform, "KEINE VERBINDUNG", 0, -1f);
            ConnectionState state = sign.AddComponent<ConnectionState>();
            state.renderers = new Renderer[] { icon, message.GetComponent<Renderer>() };
            state.message = message;
        }
    }
}
