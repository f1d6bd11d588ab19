using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>The traffic signs of the library, by TrafficSign.SignName; the last ones carry an extra plate.</summary>
        static readonly string[] SignNames =
        {
            "Stop", "GiveWay", "PriorityRoad", "NoEntry", "OneWay", "SpeedLimit30", "BikePath", "PedestrianCrossing",
            "NoEntryBikesExcepted",
        };
        const int SignsWithPlate = 1;

        /// <summary>
        /// One model a sign under the parent, named after the sign: its materials are the pole, the sign (1), the
        /// sign's back and, on a sign with an extra plate, the plate (3). The models are not drawn, they lend their art;
        /// the play levels' sign library is drawn (its copies stand in the scene).
        /// </summary>
        static void SignModels(Transform parent, bool drawn = false)
        {
            for (int i = 0; i < SignNames.Length; i++)
            {
                string name = SignNames[i];
                GameObject model = Make.Obj(name, parent);
                MeshRenderer renderer = model.AddComponent<MeshRenderer>();
                List<Material> materials = new List<Material> { Make.Material("Pole", Color.gray), Make.Material(name, Color.white), Make.Material("SignBack", Color.gray) };
                if (i >= SignNames.Length - SignsWithPlate) materials.Add(Make.Material(name + "Plate", Color.white));
                renderer.sharedMaterials = materials.ToArray();
                renderer.enabled = drawn;
                model.AddComponent<MeshFilter>();
            }
        }

        /// <summary>Levels 3-5: the signs of the map stand on the grid as static icons.</summary>
        static void SignIcons()
        {
            GameObject go = new GameObject("TrafficSignStaticIconBuilder");
            SignModels(go.transform);
            GameObject icon = Make.Prefab("TrafficSignStaticIcon");
            icon.AddComponent<MeshFilter>();
            icon.AddComponent<MeshRenderer>();
            icon.AddComponent<TrafficSignStaticIcon>();
            Make.Obj("AdditionalSign", icon.transform, 0, -0.8f, 0).AddComponent<MeshRenderer>().enabled = false;
            go.AddComponent<TrafficSignStaticIconBuilder>().staticIconPrefab = icon;
        }
    }
}
