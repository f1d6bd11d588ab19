/*
 * Builds a grid state in memory, saves it through GridStateRepository, and reads the written XML
 * back through LoadScene's non-public LoadMap, so a state written by one path is checked against
 * the reader of the other. SampleMap puts one of each kind of content into the state, and the test
 * compares the loaded copy field by field. Before init, the test starts the game, adds an
 * EditorModeManager and the repository under its fixed name, and runs one frame.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class MapStateTests
    {
        /// <summary>
        /// The street's Upper is the same Crossing object that sits in the route list, so reading
        /// bounds 10,10,6,6 through the loaded street.Upper shows the link is kept. The filler goes
        /// only into CrossingFillers, which is why two route elements come back.
        /// </summary>
        static GridState SampleMap()
        {
            Crossing crossing = new Crossing { Bounds = new[] { 10, 10, 6, 6 }, GridHeight = 100, GridWidth = 120 };
            StreetPart street = new StreetPart
            {
                Bounds = new[] { 0, 10, 10, 6 }, Direction = Direction.Right, StreetID = 2, StreetLength = 2,
                StreetWidth = 6, GridHeight = 100, GridWidth = 120, Upper = crossing
            };
            StreetPart filler = new StreetPart { Bounds = new[] { 16, 10, 2, 2 }, Direction = Direction.Up, StreetID = 9 };
            GridState state = new GridState(new List<RouteElement> { street, crossing });
            state.CrossingFillers.Add(filler);
            state.AreaName = "U1.town";
            state.TrafficSigns.Add(new TrafficSign { SignName = "Stop", FacingDirection = Direction.Left, Position = new Vector2(3.5f, -2f) });
            state.TrafficLights.Add(new TrafficLightProperties { stateString = "GGGYRRRR", position = new Vector3(1, 2, 0) });
            state.Edges.Add(new EdgeProperties { streetPartID = "SP0.10.10.6", cars = true, maxSpeed = 80, start = new Vector3(1, 2, 0), goal = new Vector3(5, 2, 0) });
            // Four crossing edges, one per label including none, in an order the test later checks
            // element by element.
            foreach (DirectionLabel label in new[] { DirectionLabel.Forward, DirectionLabel.Right, DirectionLabel.Left, DirectionLabel.none })
                state.CrossingEdges.Add(new CrossingEdgeProperties { signalingDirection = label, priority = 3, startNode = new Vector3(5, 2, 0), goalNode = new Vector3(7, 4, 0) });
            state.PlayerObjectives.Add(new Vector3(1, 2, 1));
            state.PlayerObjectives.Add(new Vector3(5, 2, 2));
            state.Buildings.Add(new BuildingProperties { position = new Vector2(4, 4), rotationCount = 1, prefabIndex = 2 });
            return state;
        }

        [Fact]
        public void MapSavedByTheRepositoryLoadsBackThroughThePlainSerializer()
        {
            Game.Start();
            new GameObject("EditorModeManager").AddComponent<EditorModeManager>();
            GridStateRepository repository = new GameObject(GridStateRepository.GRID_STATE_REPOSITORY_NAME).AddComponent<GridStateRepository>();
            repository.maxElements = 5;
            Engine.Frame();
            repository.init(SampleMap());

            string file = Path.Combine(Application.dataPath, "town.xml");
            repository.save(file);
            string xml = File.ReadAllText(file);
            LoadScene loadScene = new GameObject("Load").AddComponent<LoadScene>();
            // LoadMap is reached by reflection as a non-public instance method, and it is handed
            // the XML text read from the file, not the path.
            GridState loaded = (GridState)typeof(LoadScene).GetMethod("LoadMap", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(loadScene, new object[] { xml });

            Assert.Equal(2, loaded.RouteElements.Count);
            StreetPart street = Assert.IsType<StreetPart>(loaded.RouteElements[0]);
            Assert.Equal(new[] { 0, 10, 10, 6 }, street.Bounds);
            Assert.Equal(Direction.Right, street.Direction);
            Assert.Equal(new[] { 10, 10, 6, 6 }, street.Upper.Bounds);
            Assert.IsType<Crossing>(loaded.RouteElements[1]);
            Assert.Equal(9, loaded.CrossingFillers[0].StreetID);
            // Only the suffix of the area name is compared, not the full U1.town value.
            Assert.EndsWith(".town", loaded.AreaName);
            Assert.Equal("Stop", loaded.TrafficSigns[0].SignName);
            Assert.Equal(Direction.Left, loaded.TrafficSigns[0].FacingDirection);
            Assert.Equal(new Vector2(3.5f, -2f), loaded.TrafficSigns[0].Position);
            Assert.Equal("GGGYRRRR", loaded.TrafficLights[0].stateString);
            Assert.Equal(new Vector3(5, 2, 0), loaded.Edges[0].goal);
            Assert.Equal(new[] { DirectionLabel.Forward, DirectionLabel.Right, DirectionLabel.Left, DirectionLabel.none },
                loaded.CrossingEdges.ConvertAll(e => e.signalingDirection).ToArray());
            Assert.Equal(new Vector3(5, 2, 2), loaded.PlayerObjectives[1]);
            Assert.Equal(2, loaded.Buildings[0].prefabIndex);
            // SampleMap adds no zebra crossings, so the list must come back present and empty.
            Assert.Empty(loaded.ZebraCrossings);
        }
    }
}
