using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        const char Car = 'C', Walk = 'P', Bike = 'B', Tram = 'T';

        /// <summary>
        /// The street types, by streetObjectID: name, width, tile length, the lanes across the street (Lanes), and
        /// the lane paths each tile carries (C car, P pedestrian, B bicycle, T tram), from one side to the other.
        /// 1 is the crossing filler, 9 the corner and 10 the external corner (StreetManager's ids).
        /// </summary>
        static readonly object[][] StreetTypes =
        {
            new object[] { "Street", 6, 2, new[] { Lanes.Sidewalk, Lanes.Street, Lanes.Street, Lanes.Sidewalk }, "PCCP" },
            new object[] { "Filler", 2, 2, new[] { Lanes.Sidewalk, Lanes.Sidewalk, Lanes.Sidewalk }, "P" },
            new object[] { "Avenue", 10, 2, new[] { Lanes.Sidewalk, Lanes.Street, Lanes.Street, Lanes.Street, Lanes.Street, Lanes.Sidewalk }, "PCCCCP" },
            new object[] { "BikeStreet", 8, 2, new[] { Lanes.Sidewalk, Lanes.BikeLane, Lanes.Street, Lanes.Street, Lanes.BikeLane, Lanes.Sidewalk }, "PBCCBP" },
            new object[] { "TramStreet", 8, 2, new[] { Lanes.Sidewalk, Lanes.Street, Lanes.Street, Lanes.Street, Lanes.Sidewalk }, "PCTCP" },
            new object[] { "OneWay", 4, 2, new[] { Lanes.Sidewalk, Lanes.Street, Lanes.Sidewalk }, "PCP" },
            new object[] { "Footpath", 2, 2, new[] { Lanes.Sidewalk, Lanes.Sidewalk, Lanes.Sidewalk }, "P" },
            new object[] { "BikePath", 2, 2, new[] { Lanes.BikeLane, Lanes.BikeLane, Lanes.BikeLane }, "B" },
            new object[] { "CountryRoad", 4, 2, new[] { Lanes.Street, Lanes.Street }, "CC" },
            new object[] { "Corner", 2, 2, new[] { Lanes.Sidewalk, Lanes.Sidewalk, Lanes.Sidewalk }, "P" },
            new object[] { "ExternalCorner", 2, 2, new[] { Lanes.Sidewalk, Lanes.Sidewalk, Lanes.Sidewalk }, "P" },
        };

        /// <summary>The ids a user can draw with (the others are made by the crossing filler).</summary>
        static readonly int[] DrawableStreets = { 0, 2, 3, 4, 5, 6, 7, 8 };

        static GameObject StreetRepositoryObject()
        {
            // The object is named with the repository's own name constant, so whatever looks it up
            // by that name finds it.
            GameObject go = new GameObject(StreetRepository.STREET_REPOSITORY_NAME);
            StreetRepository repository = go.AddComponent<StreetRepository>();
            List<Street> streets = new List<Street>();
            // The index in StreetTypes is the streetObjectID, so entries must never be reordered
            // or removed.
            for (int id = 0; id < StreetTypes.Length; id++)
            {
                object[] t = StreetTypes[id];
                // The casts need each row in the order name, width, length, lanes, paths; a row
                // with another type there throws on load.
                streets.Add(new Street
                {
                    width = (int)t[1], length = (int)t[2], streetObjectID = id, lanes = (Lanes[])t[3],
                    streetObject = StreetTile((string)t[0], (int)t[1], (int)t[2], (string)t[4])
                });
            }
            repository.streets = streets.ToArray();
            repository.crossingMaterial = Make.Material("Crossing", Color.gray);
            repository.sidewalkEdgePrefab = Make.Prefab("SidewalkEdge");
            repository.sidewalkEdgePrefab.AddComponent<MeshRenderer>();
            repository.crossingPathPrefab = Make.Prefab("CrossingPath");
            return go;
        }

        /// <summary>
        /// A blank street tile, length along its x and width across its y, tagged "Street" with a collider, and
        /// its lane paths as named children: lane k of a type has the nodes "&lt;type&gt;&lt;k&gt;_0" at +x and
        /// "&lt;type&gt;&lt;k&gt;_1" at -x; car lanes k and k+1 have the line "ContLine&lt;k&gt;_&lt;k+1&gt;" between them.
        /// </summary>
        static GameObject StreetTile(string name, int width, int length, string paths)
        {
            GameObject tile = Make.Prefab(name);
            tile.tag = GlobalSceneManager.STREET_TAG;
            tile.AddComponent<MeshFilter>();
            tile.AddComponent<MeshRenderer>().sharedMaterial = Make.Material(name, Color.gray);
            tile.AddComponent<BoxCollider>().size = new Vector3(length, width, 0.1f);
            Dictionary<char, int> count = new Dictionary<char, int>();
            // Each path gets an equal band across the width: Street, width 6 with "PCCP", has a
            // band of 1.5 and lanes at y -2.25, -0.75, 0.75 and 2.25.
            float band = width / (float)paths.Length;
            float lastCarLane = 0;
            for (int i = 0; i < paths.Length; i++)
            {
                char type = paths[i];
                int k;
                // A type's first lane is numbered 0, because TryGetValue leaves k at 0 when the
                // type is new.
                count.TryGetValue(type, out k);
                count[type] = k + 1;
                float y = -width / 2f + band * (i + 0.5f);
                Make.Obj(type.ToString() + k + "_0", tile.transform, length / 2f, y, 0);
                Make.Obj(type.ToString() + k + "_1", tile.transform, -length / 2f, y, 0);
                // The line lies halfway between consecutive car lanes even with another lane
                // between them: TramStreet's C0 at y -1.6 and C1 at 1.6 put ContLine0_1 at 0, over
                // the tram lane.
                if (type == Car && k > 0)
                {
                    GameObject line = Make.Obj("ContLine" + (k - 1) + "_" + k, tile.transform, 0, (lastCarLane + y) / 2f, -0.1f);
                    // The line has a renderer, but it starts disabled.
                    line.AddComponent<MeshRenderer>().enabled = false;
                }
                if (type == Car) lastCarLane = y;
            }
            return tile;
        }
    }
}
