/*
 * Builds the two-street cross on level 1, then checks the traffic-light editor on level 6 and the
 * environment editor on level 7. It uses host commands, direct calls on scene objects and reads of
 * the grid state. ClickAt turns a world point into a screen point through the main camera and
 * sends a drag that starts and ends there. The tests use that as a click on the grid. Game.Open is
 * used both to reach an editor and to switch away and back, after which the state must still hold
 * what was edited.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Traffic-light programs on level 6, buildings and objectives on level 7.</summary>
    public class LightsTests
    {
        // a click of the mouse on the grid at this world point
        static void ClickAt(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            Game.Run("drag " + screen.x + " " + screen.y + " " + screen.x + " " + screen.y);
        }

        [Fact]
        public void ALightTurnedOnAndItsProgramEditedReachTheState()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 30");
            Game.Open("TrafficLights", 6);
            // The cross must give four light buttons on level 6.
            Assert.Equal(4, Object.FindObjectsOfType<TrafficLightButton>().Length);

            // Clicks the light, its Config, EditorA's More and the program's marker twice, then
            // runs two frames before reading the result.
            Game.Run("click Grid/TrafficLight(Clone)", "click Grid/TrafficLight(Clone)/Config", "click EditorA/More",
                "click EditorA/Program/Marker(Clone)", "click EditorA/Program/Marker(Clone)", "frames 2");
            TrafficLightButton light = Game.Find<TrafficLightButton>("Grid/A");
            // Every edge attached to light A must show red and the time label must read 48s. The
            // state must hold one light whose program is "G" then fifteen "R", 16 states in all,
            // at the light's x.
            Assert.All(light.attachedEdges, c => Assert.Equal(Color.red, c.GetComponent<Renderer>().material.color));
            Assert.Equal("48s", Game.Find<TextMesh>("EditorA/Time").text);
            TrafficLightProperties saved = Assert.Single(Game.State().TrafficLights);
            Assert.Equal("G" + new string('R', 15), saved.stateString);
            Assert.Equal(light.transform.position.x, saved.position.x);

            Game.Open("Environment", 7);
            Game.Open("TrafficLights", 6);
            // After a round trip to level 7, exactly one button on level 6 must be active and
            // carry the saved program.
            Assert.Single(Object.FindObjectsOfType<TrafficLightButton>(), b => b.IsTrafficLightActive() && b.properties.stateString == saved.stateString);
        }

        [Fact]
        public void ALightStandsAtAConnectionWithNoLaneBeforeItAndAtTheEndOfAZebraThatLeadsNowhere()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 30");
            Game.Open("TrafficLights", 6);
            // away from the map: a connection that no lane leads into, and a sidewalk that ends in a zebra with no way on
            CrossingEdge connection = new GameObject("Connection").AddComponent<CrossingEdge>();
            // The connection's start node at (80,70,0) is where its light must stand. The sidewalk
            // runs from x 90 to 85 at y 80, and the zebra runs on from 85 to 80.
            connection.properties.startNode = new Vector3(80, 70, 0);
            EditorEdge sidewalk = new GameObject("Sidewalk").AddComponent<EditorEdge>(), zebra = new GameObject("Zebra").AddComponent<EditorEdge>();
            sidewalk.properties.pedestrians = zebra.properties.pedestrians = true;
            sidewalk.properties.start = new Vector3(90, 80, 0);
            sidewalk.properties.goal = zebra.properties.start = new Vector3(85, 80, 0);
            zebra.properties.goal = new Vector3(80, 80, 0);
            zebra.properties.intersectionGroup = "ZE80.80.4.4";

            // SendMessage calls the Grid's two builder methods by name, so lights for the new
            // connection and zebra are made with no level switch.
            Game.Find("Grid").SendMessage("BuildCrossingTrafficLights");
            Game.Find("Grid").SendMessage("BuildZebraTrafficLights");
            TrafficLightButton[] lights = Object.FindObjectsOfType<TrafficLightButton>();
            // The connection's light must sit at its start node, and the zebra's light at the
            // zebra's goal (80,80) with z -1 instead of the goal's z of 0.
            Assert.Equal(new Vector3(80, 70, 0), Assert.Single(lights, b => b.attachedEdges.Contains(connection)).properties.position);
            Assert.Equal(new Vector3(80, 80, -1), Assert.Single(lights, b => b.attachedEditorEdges.Contains(zebra)).properties.position);
        }

        [Fact]
        public void APlacedAndTurnedBuildingAndObjectivesInOrderReachTheState()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 30");
            Game.Open("Environment", 7);

            Game.Run("click ShopButton");
            // Places the shop at world (10,10). One Rotate click must then give rotationCount 1,
            // with prefabIndex 1 for the shop.
            ClickAt(new Vector3(10, 10, 0));
            Game.Run("frames 2", "click Grid/Shop/Rotate");
            BuildingProperties shop = Assert.Single(Game.State().Buildings);
            Assert.Equal(new[] { 10f, 10f, 1, 1 }, new[] { shop.position.x, shop.position.y, shop.prefabIndex, shop.rotationCount });
            // The shop's ___COLLIDER child must turn with it.
            Assert.Equal(Game.Find("Grid/Shop").transform.rotation, Game.Find("Grid/Shop/___COLLIDER").transform.rotation);
            // dragged, later on: the map keeps where it was left
            Vector3 from = Camera.main.WorldToScreenPoint(new Vector3(10, 10, 0)), to = Camera.main.WorldToScreenPoint(new Vector3(20, 15, 0));
            // Twenty frames pass before the drag from (10,10) to (20,15). The state must then hold
            // (20.5,14.5), half a unit off the drop point on each axis.
            Game.Run("frames 20", "drag " + from.x + " " + from.y + " " + to.x + " " + to.y, "frames 2");
            shop = Assert.Single(Game.State().Buildings);
            Assert.Equal(new[] { 20.5f, 14.5f }, new[] { shop.position.x, shop.position.y });

            // back to marking objectives: the first marked is the start (1), the next one the goal (2); the lane's start at
            // the map's edge, which nothing leads into, has no button
            Game.Run("click Objectives");
            // Each point's z is the order number that the state must store with it.
            Vector3[] marked = { new Vector3(3, 0.8f, 1), new Vector3(23, 0.8f, 2) };
            foreach (Vector3 objective in marked) ClickAt(objective);
            // This click finds no button and must add nothing to the objectives.
            ClickAt(new Vector3(-23, 0.8f, 0));
            Assert.Equal(marked, Game.State().PlayerObjectives);
            Assert.DoesNotContain(Object.FindObjectsOfType<PlayerObjectiveButton>(), b => b.transform.position.x == -23);
        }

        [Fact]
        public void ALogoBroughtBackByUndoKeepsItsStoredRotation()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 30");
            Game.Open("Environment", 7);
            // the host's palette has no logo: the shop's model is named as one (a logo placed anew takes three turns)
            Object.FindObjectOfType<BuildingAdder>().prefabs[1].name = "Logo";
            Game.Run("click ShopButton");
            ClickAt(new Vector3(10, 10, 0));
            Game.Run("frames 2");
            Assert.Equal(3, Assert.Single(Game.State().Buildings).rotationCount);

            // One Rotate and then Undo must bring rotationCount back to 3, and afterwards the Redo
            // button's collider must be enabled.
            Game.Run("click Grid/Logo/Rotate", "frames 2", "click Undo", "frames 2");
            Assert.Equal(3, Assert.Single(Game.State().Buildings).rotationCount);
            Assert.True(Game.Find("Redo").GetComponent<Collider>().enabled);
        }
    }
}
