/*
 * Drives the editor through scripted clicks and frames: it draws streets, opens the path or
 * crossing editor, and then checks the EditorEdge and CrossingEdge objects in the scene and what
 * an edit wrote into Game.State(). Each test starts the editor afresh. Edits are checked twice, on
 * the scene object and on the state entry matched to it by IsSameOf.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Lane paths on level 3 and crossing connections on level 4.</summary>
    public class PathsTests
    {
        static EditorEdge[] Edges(string part) { return Object.FindObjectsOfType<EditorEdge>().Where(e => e.name.StartsWith(part + "-E")).ToArray(); }

        /// <summary>
        /// Only active connections are found, and of those only the ones IsEdgeEnabled reports as
        /// enabled.
        /// </summary>
        static CrossingEdge[] Enabled() { return Object.FindObjectsOfType<CrossingEdge>().Where(e => e.IsEdgeEnabled()).ToArray(); }

        [Fact]
        public void EachLaneOfADrawnStreetGetsAnEdgeAndAnEditReachesTheState()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 30");
            Game.Open("EditPaths", 3);

            // the left half of the horizontal street (cells 37..57, x -23..-3): two car lanes, two sidewalks
            EditorEdge[] lanes = Edges("SP37.37.20.6");
            Assert.Equal(new[] { 80f, 80f, 3f, 3f }, lanes.Select(e => e.properties.maxSpeed).OrderByDescending(v => v));
            Assert.All(lanes, e => Assert.Equal(new[] { -23f, -3f }, new[] { e.properties.start.x, e.properties.goal.x }.OrderBy(x => x)));

            Game.Run("click SP37.37.20.6-E0", "click SpeedUp");
            Assert.Equal("85", Game.Find<TextMesh>("MaxSpeed").text);
            // Only the edited lane reaches the state, and IsSameOf matches it to the part's first
            // car lane.
            EdgeProperties saved = Assert.Single(Game.State().Edges);
            Assert.True(saved.IsSameOf(lanes.First(e => e.properties.cars).properties));
            Assert.Equal(85f, saved.maxSpeed);
        }

        [Fact]
        public void SwitchingDirectionSwapsTheEndsAndShowsTheLineBetweenOpposedLanes()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, "frames 30");
            Game.Open("EditPaths", 3);
            EditorEdge lane = Object.FindObjectsOfType<EditorEdge>().First(e => e.properties.cars);
            string name = lane.name;
            Vector3 start = lane.properties.start, goal = lane.properties.goal;
            // The line between the lanes is looked up by path from the lane's street part id, and
            // it starts hidden while both lanes run the same way.
            Renderer line = Game.Find<Renderer>("Grid/" + lane.properties.streetPartID + "_1/ContLine0_1");
            Assert.False(line.enabled);

            Game.Run("click " + lane.name, "click SwitchDirection");
            Assert.Equal(new[] { goal, start }, new[] { lane.properties.start, lane.properties.goal });
            Assert.True(lane.properties.reverseDirection);
            Assert.True(Assert.Single(Game.State().Edges).reverseDirection);
            Assert.True(line.enabled);

            // undo rebuilds the tiles and the lanes, both one way again: a lane switched again still shows the line
            Game.Run("click Undo", "frames 2", "click " + name, "click SwitchDirection");
            // The renderer is found again by path because the one held in line belonged to the
            // tiles that undo replaced.
            Assert.True(Game.Find<Renderer>("Grid/" + lane.properties.streetPartID + "_1/ContLine0_1").enabled);
        }

        [Fact]
        public void AZebraCrossingOnTheFirstTileOrBesideAnotherGetsAGroupOfItsOwn()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, "frames 30");
            Game.Open("EditPaths", 3);
            StreetPart part = Game.State().RouteElements.OfType<StreetPart>().Single();
            GameObject[] tiles = StreetManagerUtil.GetStreetTiles(part, Game.Find("Grid").transform).ToArray();
            // Tile 0 is the first tile, and tiles 3 and 4 lie side by side, the two cases the test
            // name covers.
            GameObject[] zebras = { tiles[0], tiles[3], tiles[4] };
            Game.State().ZebraCrossings.AddRange(zebras.Select(t => t.transform.position));

            // the graph builder takes every second group of tiles, from the second one on, as a zebra crossing
            List<List<GameObject>> groups = (List<List<GameObject>>)typeof(InitialGraphBuilder).GetMethod("GetPartTilesGroups", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Game.Find<InitialGraphBuilder>("Grid"), new object[] { part });
            // Traced with these zebras, the groups run [], [t0], [t1, t2], [t3], [], [t4], [t5 and
            // on]: every odd group holds one zebra tile in order, and the even groups, empty ones
            // included, hold the other tiles in order.
            Assert.Equal(zebras, groups.Where((g, i) => i % 2 == 1).Select(g => Assert.Single(g)));
            Assert.Equal(tiles.Except(zebras), groups.Where((g, i) => i % 2 == 0).SelectMany(g => g));
        }

        [Fact]
        public void AFourWayCrossingOfTwoWayStreetsGetsItsTurnsAndAPriorityReachesTheState()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 30");
            Game.Open("EditPaths", 3);
            // With left ctrl held, each click adds a lane to the selection, so one SwitchDirection
            // turns the E1 lane of all four street parts.
            Game.Run("click SP37.37.20.6-E1", "hold left ctrl", "click SP63.37.20.6-E1", "click SP57.13.6.24-E1",
                "click SP57.43.6.25-E1", "release left ctrl", "click SwitchDirection");
            Game.Open("EditCrossings", 4);

            CrossingEdge[] connections = Object.FindObjectsOfType<CrossingEdge>();
            // Twelve is four entrances times the three turns checked below.
            Assert.Equal(12, Enabled().Length);
            Assert.Equal(4, connections.Select(c => c.properties.startNode).Distinct().Count());
            Assert.All(connections.GroupBy(c => c.properties.startNode), entrance => Assert.Equal(
                new[] { DirectionLabel.Forward, DirectionLabel.Right, DirectionLabel.Left }, entrance.Select(c => c.properties.signalingDirection).OrderBy(d => d).ToArray()));

            CrossingEdge sign = connections[0];
            Vector3 screen = Camera.main.WorldToScreenPoint(sign.transform.position);
            // A press and release over the connection's screen position sets its priority to 2,
            // which the state entry must match.
            Game.Run("mouse " + screen.x + " " + screen.y, "hold Mouse0", "release Mouse0");
            Assert.Equal(2, sign.properties.priority);
            Assert.Equal(2, Game.State().CrossingEdges.Single(p => p.IsSameOf(sign.properties)).priority);
        }

        [Fact]
        public void TheFiltersReachConnectionsBuiltAfterThemAndBringBackTheHiddenOnes()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 30");
            Game.Open("EditCrossings", 4);
            CrossingBuilder builder = Game.Find<CrossingBuilder>("Grid");
            // the connections rebuilt as undo does, a frame apart: a filter used in between has none to filter
            builder.ClearScene();
            // FilterRight is clicked a frame after ClearScene, when no connection exists; after
            // RestoreState, the rebuilt connections still show only Forward once FilterLeft is
            // also on.
            Game.Run("frames 1", "click FilterRight");
            builder.RestoreState();
            Game.Run("click FilterLeft");
            CrossingEdge[] all = builder.GetComponentsInChildren<CrossingEdge>(true);
            Assert.Contains(all, c => c.properties.signalingDirection != DirectionLabel.Forward);
            Assert.All(Object.FindObjectsOfType<CrossingEdge>(), c => Assert.Equal(DirectionLabel.Forward, c.properties.signalingDirection));

            // a connection goes while the turns are hidden: the filters still show the hidden ones again
            Object.Destroy(all[0].gameObject);
            // Destroy takes effect at the end of the frame, so a frame passes before the filters
            // are switched off again; the count is then every connection but the destroyed one.
            Game.Run("frames 1", "click FilterLeft", "click FilterRight");
            Assert.Equal(all.Length - 1, Object.FindObjectsOfType<CrossingEdge>().Length);
        }

        [Fact]
        public void OfTheConnectionsBetweenTwoDividedRoadsOnlyTheNonCrossingOnesStay()
        {
            Game.StartEditor();
            // Two parallel country roads are dragged at heights 384 and 406, then a vertical
            // street is drawn across them.
            Game.Run("click CountryRoad", "drag 402 384 622 384", "drag 402 406 622 406", "click Street", Game.VerticalStreet, "frames 30");
            Game.Open("EditPaths", 3);
            // the lower carriageways drive the other way: each side has an entrance and an exit
            Game.Run("click SP38.38.19.4-E0", "hold left ctrl", "click SP38.38.19.4-E1", "click SP63.38.19.4-E0",
                "click SP63.38.19.4-E1", "release left ctrl", "click SwitchDirection");
            Game.Open("EditCrossings", 4);

            CrossingEdge[] kept = Enabled();
            Assert.Equal(6, kept.Select(c => c.properties.startNode).Distinct().Count());
            Assert.All(kept.GroupBy(c => c.properties.startNode), entrance => Assert.Single(entrance, c => c.properties.signalingDirection == DirectionLabel.Forward));
            // No two kept connections share an entrance, or an exit, with the same turn label and
            // U-turn flag.
            Assert.All(kept.GroupBy(c => new { c.properties.startNode, c.properties.signalingDirection, c.properties.isUTurn }), g => Assert.Single(g));
            Assert.All(kept.GroupBy(c => new { c.properties.goalNode, c.properties.signalingDirection, c.properties.isUTurn }), g => Assert.Single(g));
            Assert.Contains(kept, c => c.properties.isUTurn);
        }
    }
}
