using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The traffic simulation: Play on level 5, the same traffic on level 11.</summary>
    public class TrafficTests
    {
        /// <summary>A cross of two streets, with a light at the entrance of the lower eastbound lane (its state string), opened in Play.</summary>
        static CompiledGraph PlayCrossWithLight(string states)
        {
            // Two streets crossing, the light added, then Play.
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 5");
            Game.AddLightAtTheCrossing(states);
            Game.Run("click Play");
            Game.RunUntilLevel(5);
            // The graph is read two frames after level 5 loads.
            Game.Run("frames 2");
            return Object.FindObjectOfType<CompiledGraph>();
        }

        /// <summary>
        /// The generator's object also carries a TrafficVehicle, so it is left out by name.
        /// </summary>
        static IEnumerable<TrafficVehicle> Vehicles() { return Object.FindObjectsOfType<TrafficVehicle>().Where(v => v.name != "TrafficGenerator"); }

        /// <summary>
        /// Runs at most max frames and stops as soon as done holds. The assert fails if it never
        /// held, and done is called once more after the loop.
        /// </summary>
        static void FramesUntil(System.Func<bool> done, int max)
        {
            for (int i = 0; i < max && !done(); i++) Engine.Frame();
            Assert.True(done());
        }

        [Fact]
        public void TheMapBecomesTheGraphAndVehiclesDriveWaitingAtRedUntilGreen()
        {
            CompiledGraph graph = PlayCrossWithLight("RRGGY");

            // the lane edges of four half streets (two car lanes and two sidewalks each), the twelve crossing paths
            Assert.Equal(40, graph.GetNodeCount());
            // 16 lane edges plus 12 crossing paths make the 28 edges.
            Assert.Equal(16, Enumerable.Range(0, 28).Count(e => string.IsNullOrEmpty(graph.GetIntersectionGroup(e))));
            Assert.Equal(12, Enumerable.Range(0, 28).Count(e => graph.GetIntersectionGroup(e) == "CR57.37.6.6"));
            Assert.Equal(28, graph.GetEdgeCount());
            int light = Assert.Single(graph.GetGroupNodes("TLG0"));
            Assert.Equal(new Vector3(-3, 0, -1.8f), graph.GetNodePosition(light));
            Assert.NotNull(GameObject.Find("TL-3_-1").GetComponent<TrafficLightSystem>());

            Game.Run("frames 20");
            // Play has no player: none of its vehicles is taken for one, and looking for it fails nothing
            Assert.Null(GlobalSceneManager.GetPlayerVehicle());
            Assert.Empty(Engine.Errors);
            Dictionary<TrafficVehicle, Vector3> seen = Vehicles().ToDictionary(v => v, v => v.transform.position);
            Assert.NotEmpty(seen);
            Game.Run("frames 10");
            // Over 10 frames at least one vehicle has moved more than half a metre.
            Assert.Contains(seen.Keys, v => Vector3.Distance(v.transform.position, seen[v]) > 0.5f);

            int lane = graph.GetIncomingEdges(light)[0];
            TrafficVehicle waiting = null;
            // A vehicle stopped on the lane into the light, less than 5 from its goal.
            FramesUntil(() => (waiting = Vehicles().FirstOrDefault(v => v.currentEdge == lane && v.currentSpeed == 0 && v.GetDistanceToGoal() < 5)) != null, 250);
            Assert.False(graph.IsNodeOpen(light));
            Vector3 stop = waiting.transform.position;
            Game.Run("frames 50");
            // Exact equality: while red the waiting vehicle does not creep forward at all.
            Assert.Equal(stop, waiting.transform.position);

            FramesUntil(() => graph.IsNodeOpen(light), 300);
            // Its next edge is a path of the crossing, not another lane.
            FramesUntil(() => waiting.currentEdge != lane, 150);
            Assert.Equal("CR57.37.6.6", graph.GetIntersectionGroup(waiting.currentEdge));

            // the map keeps its light for the next Play
            Game.Run("click DrawStreets", "frames 5", "click Play", "frames 5");
            Assert.Single(Object.FindObjectOfType<CompiledGraph>().GetGroupNodes("TLG0"));
        }

        [Fact]
        public void ALightRunsItsStateStringTickByTickAndOpensItsNodesOnGreen()
        {
            CompiledGraph graph = PlayCrossWithLight("RGGY");
            TrafficLightSystem system = GameObject.Find("TL-3_-1").GetComponent<TrafficLightSystem>();
            int node = Assert.Single(graph.GetGroupNodes("TLG0"));
            // the lamp shown and whether the node is open, frame by frame for two rounds of four ticks of 3 s (a marker of the light editor)
            string shown = "", open = "";
            // At 50 frames a second a 3 s tick is 150 frames, so 1200 frames are 8 ticks, two
            // rounds of RGGY.
            for (int i = 0; i < 1200; i++)
            {
                Engine.Frame();
                shown += system.red.gameObject.activeSelf ? 'R' : system.green.gameObject.activeSelf ? 'G' : system.yellow.gameObject.activeSelf ? 'Y' : '-';
                open += graph.IsNodeOpen(node) ? 'o' : 'c';
            }
            string ticks = "", early = "";
            // Splits the lamps into runs of one colour. end stops at the first frame with another
            // lamp.
            for (int start = 0, end; start < shown.Length; start = end)
            {
                for (end = start; end < shown.Length && shown[end] == shown[start]; end++) { }
                // Run length in ticks: the two green ticks are one run of 300 frames, so 300 / 150
                // gives G2.
                ticks += shown[start] + Mathf.RoundToInt((end - start) / 150f).ToString();
                // 25 frames is half a second into the run.
                early += open[start + 25];
            }
            Assert.Equal("R1G2Y1R1G2Y1", ticks);
            // half a second into each: red closes the node, green opens it, yellow after green keeps it open for its first second
            Assert.Equal("cooco", early.Substring(0, 5));
        }

        [Fact]
        public void TheDensityButtonsSetTheLimitsThatGenerationKeeps()
        {
            PlayCrossWithLight("G");
            GlobalCarList cars = Object.FindObjectOfType<GlobalCarList>();
            // The vehicles out before the limit drops, to check later that the pool hands them out
            // again.
            List<TrafficVehicle> first = Vehicles().Where(v => v.typeOfVehicle != VehicleType.Pedestrians).ToList();
            // Four clicks down reach 0. A single click up from there gives 5.
            for (int i = 0; i < 4; i++) Game.Run("click VehiclesDown");
            Assert.Equal("0", Game.Find<TextMesh>("VehiclesDensity").text);
            Assert.Equal(0, Object.FindObjectOfType<TrafficGenerator>().maxNonPedestrians);
            // the vehicles on the map leave it and go back to the pool; no new ones come
            FramesUntil(() => cars.GetNonPedestrianCount() == 0, 600);
            // Inactive means back in the pool.
            Assert.All(first, v => Assert.False(v.gameObject.activeSelf));

            Game.Run("click VehiclesUp");
            Assert.Equal("5", Game.Find<TextMesh>("VehiclesDensity").text);
            int most = 0;
            for (int i = 0; i < 300; i++)
            {
                Engine.Frame();
                most = Mathf.Max(most, cars.GetNonPedestrianCount());
            }
            // Over 300 frames the count reaches 5 and never goes past it.
            Assert.Equal(5, most);
            Assert.Equal("(5)", Game.Find<TextMesh>("VehiclesCount").text);
            // At least one of the first vehicles is reused from the pool rather than made anew.
            Assert.Contains(first, v => v.gameObject.activeSelf);
        }

        [Fact]
        public void APedestrianWithoutMecanimThatIsHitFadesAway()
        {
            PlayCrossWithLight("G");
            // a pedestrian as the generator's, animated without Mecanim: its Animation plays the idle and walking clips
            GameObject prefab = Object.FindObjectOfType<TrafficGenerator>().vehiclesPrefabs.Find(p => p.name == "Pedestrian1");
            // A copy of the prefab made here, not by the generator.
            GameObject walker = Object.Instantiate(prefab);
            PedestrianAnimator animator = walker.GetComponent<PedestrianAnimator>();
            animator.useMecanim = false;
            // Without Mecanim the clips are played through an Animation component, so one must be
            // there. The clips are empty ones, only named.
            walker.AddComponent<Animation>();
            animator.idle = new AnimationClip { name = "Idle" };
            animator.walking = new AnimationClip { name = "Walking" };
            Game.Run("frames 2");

            animator.SetHitAngle(90, walker.transform.position + Vector3.forward);
            Game.Run("frames 100");
            Assert.False(walker.GetComponent<Collider>().enabled);
            // Unity's equality makes a destroyed object compare equal to null.
            FramesUntil(() => walker == null, 500);
        }

        [Fact]
        public void ACarsWheelsTurnByTheWayItGoesEarlyAndLate()
        {
            PlayCrossWithLight("G");
            // a tenth of a radian a metre (5.7 degrees): the default turn is too small to measure
            IEnumerable<WheelAnimator> prefabs = Object.FindObjectOfType<TrafficGenerator>().vehiclesPrefabs.Select(p => p.GetComponent<WheelAnimator>()).Where(w => w != null);
            // The prefabs are set too, so vehicles generated after this turn their wheels at the
            // same rate.
            foreach (WheelAnimator wheels in Object.FindObjectsOfType<WheelAnimator>().Concat(prefabs)) wheels.animationSpeed = 1;
            // 0.1 rad is 5.73 degrees, with about half a degree allowed either side.
            Assert.InRange(WheelTurnPerMetre(), 5.2f, 6.3f);
            Game.Run("frames 500");
            // Measured again after 500 frames, when other vehicles may have been generated from
            // the prefabs.
            Assert.InRange(WheelTurnPerMetre(), 5.2f, 6.3f);
        }

        /// <summary>The degrees that the back wheel of a car going at speed turns in a frame, by the metres the car goes.</summary>
        static float WheelTurnPerMetre()
        {
            WheelAnimator car = null;
            // Above speed 20 a car goes far enough in one frame for the angle to be measured.
            FramesUntil(() => (car = Object.FindObjectsOfType<WheelAnimator>().FirstOrDefault(w => w.GetComponent<TrafficVehicle>().currentSpeed > 20)) != null, 200);
            Transform wheel = car.transform.Find("backL");
            Vector3 turned = wheel.forward;
            Vector3 was = car.transform.position;
            Engine.Frame();
            // Degrees turned by the back wheel in one frame, divided by the metres gone in that
            // frame.
            return Vector3.Angle(turned, wheel.forward) / Vector3.Distance(was, car.transform.position);
        }

        [Fact]
        public void InTheGameAVehicleThatWouldReachThePlayersCrossingFirstWaitsUntilItsTime()
        {
            // a slow bike, so that a car from the vertical street would be at the crossing long before it; the map has no
            // buildings to hide the street's entrance, so the generator makes vehicles in sight
            TrafficVehicle bike = RideTests.Ride();
            bike.maxSpeed = 3;
            TrafficGenerator generator = Object.FindObjectOfType<TrafficGenerator>();
            generator.generateOnVisibleNodes = true;
            // The generator's private queue, keyed by the time at which each vehicle is made
            // active.
            var queue = (Dictionary<float, TrafficVehicle>)typeof(TrafficGenerator).GetField("activationQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(generator);
            Game.Run(Game.SwipeUp);
            FramesUntil(() => queue.Count > 1, 300);
            List<KeyValuePair<float, TrafficVehicle>> queued = queue.OrderBy(q => q.Key).ToList();
            // The earliest is held back more than half a second, not started at once.
            Assert.True(queued[0].Key > Time.time + 0.5f);
            Assert.All(queued, q => Assert.False(q.Value.gameObject.activeSelf));

            // each starts at its time
            FramesUntil(() => queued[0].Value.gameObject.activeSelf, 100);
            // Each becomes active within 0.05 s after its key.
            Assert.InRange(Time.time, queued[0].Key, queued[0].Key + 0.05f);
            Assert.False(queued[1].Value.gameObject.activeSelf);
            FramesUntil(() => queued[1].Value.gameObject.activeSelf, 100);
            Assert.InRange(Time.time, queued[1].Key, queued[1].Key + 0.05f);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void OutgoingEdgesOfAVehicleTypeAreTheOpenOnesThatAllowIt()
        {
            Game.Start();
            CompiledGraph graph = new GameObject("Graph").AddComponent<CompiledGraph>();
            for (int i = 0; i < 5; i++) graph.AddNewNode();
            // Edge indices follow the order of connecting: 0, 1, 2 and 3.
            int road = graph.ConnectNodes(0, 1), sidewalk = graph.ConnectNodes(0, 2), bikePath = graph.ConnectNodes(0, 3), blocked = graph.ConnectNodes(0, 4);
            graph.SetAllowsVehicleType(road, VehicleType.Car, true);
            graph.SetAllowsVehicleType(sidewalk, VehicleType.Pedestrians, true);
            graph.SetAllowsVehicleType(bikePath, VehicleType.Bicycle, true);
            graph.SetAllowsVehicleType(blocked, VehicleType.Car, true);
            // The blocked edge allows cars and is still left out.
            graph.SetEdgeBlocked(blocked, true);

            Assert.Equal(new[] { road }, graph.GetOutgoingOfType(VehicleType.Car, 0));
            Assert.Equal(new[] { sidewalk }, graph.GetOutgoingOfType(VehicleType.Pedestrians, 0));
            // a bicycle may also take the sidewalk
            Assert.Equal(new[] { sidewalk, bikePath }, graph.GetOutgoingOfType(VehicleType.Bicycle, 0));
            // No edge allows a tram.
            Assert.Empty(graph.GetOutgoingOfType(VehicleType.Tram, 0));
        }

        [Fact]
        public void EdgesAddedDeletedSplitOrExtendedAfterTheListsWereReadShowInThemWithTheirSettings()
        {
            Game.Start();
            CompiledGraph graph = new GameObject("Graph").AddComponent<CompiledGraph>();
            graph.edgePrefab = Host.Make.Prefab("Edge");
            graph.edgePrefab.AddComponent<Edge>();
            for (int i = 0; i < 4; i++) graph.AddNewNode();
            int road = graph.ConnectNodes(0, 1);
            // The lists read here still show the edges connected afterwards.
            Assert.Equal(new[] { road }, graph.GetOutgoingEdges(0));
            int other = graph.ConnectNodes(0, 2);
            Assert.Equal(new[] { road, other }, graph.GetOutgoingEdges(0));
            Assert.Equal(new[] { other }, graph.GetIncomingEdges(2));
            // the edge after the deleted one takes its index
            graph.DeleteEdge(road, false);
            Assert.Equal(new[] { 0 }, graph.GetOutgoingEdges(0));
            Assert.Empty(graph.GetIncomingEdges(1));

            // the halves of a split edge get its settings, not those of the edge that took its index
            int walk = graph.ConnectNodes(2, 3);
            // Edge 0 is now the one from 0 to 2, and walk is edge 1. The two get different
            // settings so the halves show which they came from.
            graph.SetMaxSpeed(0, 50);
            graph.SetAllowsVehicleType(0, VehicleType.Car, true);
            graph.SetMaxSpeed(walk, 5);
            graph.SetAllowsVehicleType(walk, VehicleType.Pedestrians, true);
            graph.SplitEdge(0);
            // The two halves are the last edges.
            int[] halves = { graph.GetEdgeCount() - 2, graph.GetEdgeCount() - 1 };
            Assert.All(halves, e => Assert.Equal(new object[] { 50f, true, false }, new object[] { graph.GetMaxSpeed(e), graph.AllowsVehicleType(e, VehicleType.Car), graph.AllowsVehicleType(e, VehicleType.Pedestrians) }));

            // a node extended from the scene's node object: the new edge is as long as it stands once the new node is moved
            Node prefab = new GameObject("Node").AddComponent<Node>();
            prefab.transform.position = new Vector3(100, 0, 100);
            graph.ExtendNode(3, prefab);
            int extension = graph.GetEdgeCount() - 1, added = graph.GetNodeCount() - 1;
            // Compared to three decimal places.
            Assert.Equal(Vector3.Distance(graph.GetNodePosition(3), graph.GetNodePosition(added)), graph.GetEdgeLength(extension), 3);
        }

        [Fact]
        public void AGraphAsASceneHoldsItAndItsWatchListsAndFirstVehiclesKeepToWhatStands()
        {
            Game.Start();
            CompiledGraph graph = new GameObject("Graph").AddComponent<CompiledGraph>();
            for (int i = 0; i < 6; i++) graph.AddNewNode();
            // Node 0 stays at the origin, and nodes 1 to 5 stand 10 apart along x.
            for (int i = 1; i < 6; i++) graph.SetNodePosition(i, new Vector3(i * 10, 0, 0));
            // two paths of one intersection from one entrance to two exits, the lanes after them with no group
            int left = graph.ConnectNodes(0, 1), right = graph.ConnectNodes(0, 4);
            graph.ConnectNodes(1, 3);
            graph.ConnectNodes(4, 5);
            graph.SetIntersectionGroup(left, "X");
            graph.SetIntersectionGroup(right, "X");
            // Both paths leave from one entrance, so neither watches the other.
            Assert.Empty(graph.GetWatchListEdges(left));

            // the vehicle nearest the goal is the first on the edge, a destroyed one left in the list is not
            TrafficVehicle far = new GameObject("Far").AddComponent<TrafficVehicle>(), near = new GameObject("Near").AddComponent<TrafficVehicle>();
            far.transform.position = new Vector3(10, 0, 0);
            near.transform.position = new Vector3(1, 0, 0);
            // GetCarsList gives the edge's own list, so adding to it puts the vehicles on the
            // edge.
            graph.GetCarsList(left).AddRange(new[] { far, near });
            Object.DestroyImmediate(near.gameObject);
            // Far stands on node 1, the goal, 0 from it. Near would be 9 away even if it were not
            // destroyed.
            Assert.Same(far, graph.GetFirstOnEdge(left));

            // a copy of the graph, as a loaded scene holds it (its car lists are not kept): no cars yet, and it takes new edges
            CompiledGraph copy = Object.Instantiate(graph.gameObject).GetComponent<CompiledGraph>();
            Assert.Equal(0f, copy.GetDensity(left));
            // The copy still holds the four edges, so the next index is 4.
            Assert.Equal(4, copy.ConnectNodes(5, 0));
            Assert.Equal(new[] { 4 }, copy.GetIncomingEdges(0));
        }

        [Fact]
        public void WithoutAServerLevel11WarnsAndGoesBackToThePlayerMenu()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "click Play");
            Game.RunUntilLevel(5);
            Game.Run("frames 5");
            // From the Play map to the player game, which loads level 11.
            Object.FindObjectOfType<EditorModeManager>().SetPlayerGame();
            Game.RunUntilLevel(11);
            Game.Run("frames 5");
            // The same 40 nodes as the cross in Play.
            Assert.Equal(40, Object.FindObjectOfType<CompiledGraph>().GetNodeCount());
            ConnectionState state = Object.FindObjectOfType<ConnectionState>();
            // Without a server the connection warning is shown.
            Assert.All(state.renderers, r => Assert.True(r.enabled));

            Game.Run("frames 250");
            Assert.Equal("WIRD BEENDET", state.message.text);
            // Back to level 10 within 200 frames.
            Game.RunUntilLevel(10, 200);
        }

        [Fact]
        public void ATutorialSavedOnTheServerIsPlayedOnLevel11WithItsMap()
        {
            Game.StartEditor(withServer: true);
            // The map is saved on the server as tutorial1. NewFile clears the editor, so level 11
            // can only get its streets from the saved map.
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "click SaveToServer", "frames 10",
                "click MapNameBox", "type tutorial1", "click SaveMap", "frames 2", "click NewFile", "frames 10",
                "click Menu", "frames 10", "click Tutorials", "frames 2", "click TutorialMapList/tutorial1", "click PlayTutorial");
            Game.RunUntilLevel(11);
            Game.Run("frames 5");
            // The 28 edges of the cross come from the saved map.
            Assert.Equal(28, Object.FindObjectOfType<CompiledGraph>().GetEdgeCount());
            // With a server the connection warning stays hidden.
            Assert.All(Object.FindObjectOfType<ConnectionState>().renderers, r => Assert.False(r.enabled));
        }
    }
}
