using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class StreetTests
    {
        [Fact]
        public void TwoStreetsDrawnAcrossMakeACrossingWithItsFillersInTheMapState()
        {
            Game.StartEditor();
            Game.Run("click CountryRoad", Game.HorizontalStreet, Game.VerticalStreet, "frames 3");

            Crossing crossing = Game.State().RouteElements.OfType<Crossing>().Single();
            // Bounds are x, y, width and height: the crossing covers x 58 to 62.
            Assert.Equal(new[] { 58, 38, 4, 4 }, crossing.Bounds);
            Assert.Equal(new[] { "CR58.38.4.4" }, Game.GridChildren("CR"));
            Assert.Equal(4, Game.State().CrossingFillers.Count);
            Assert.All(Game.State().CrossingFillers, f => Assert.Equal(9, f.StreetID));
            // each street is split at the crossing into two parts that end at it
            StreetPart[] parts = Game.State().RouteElements.OfType<StreetPart>().ToArray();
            Assert.Equal(4, parts.Length);
            Assert.All(parts, p => Assert.True(p.Upper == crossing || p.Lower == crossing));
            // The left part ends where the crossing starts (x + width = 58), and the right part
            // starts where it ends (58 + 4 = 62).
            Assert.Contains(parts, p => p.Bounds[0] + p.Bounds[2] == 58);
            Assert.Contains(parts, p => p.Bounds[0] == 62);
            Assert.All(parts, p => Assert.NotEmpty(Game.GridChildren(p.UniqueName + "_")));
        }

        [Fact]
        public void ReducedBoundsOfAStreetWithSidewalksOnBothSidesLoseAFillerOnEachSide()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 3");
            // d is read from the StreetManager, so the expectation follows its setting.
            int d = Object.FindObjectOfType<StreetManager>().fillerStreetSize;
            foreach (StreetPart p in Game.State().RouteElements.OfType<StreetPart>())
            {
                int[] b = p.Bounds;
                // Horizontal parts shrink in y and height, vertical parts in x and width.
                Assert.Equal(p.horizontal() ? new[] { b[0], b[1] + d, b[2], b[3] - d } : new[] { b[0] + d, b[1], b[2] - d, b[3] }, p.ReducedBounds);
            }
        }

        [Fact]
        public void StreetIsNotDrawnWhereItWouldOverlapAnother()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, "mouse 432 394", "hold Mouse0");
            Cursor cursor = Object.FindObjectOfType<Cursor>();
            // The second point runs the new street into the first, so the cursor turns red.
            Game.Run("mouse 500 394", "mouse 660 394");
            Assert.Equal(Color.red, cursor.color);
            Game.Run("release Mouse0", "frames 2");
            // The overlapping street is not added; only the first remains.
            Assert.Single(Game.State().RouteElements);
        }

        [Fact]
        public void DeleteModeRemovesWhatLiesInsideTheDrag()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, "drag 300 450 300 550", "frames 2");
            Game.Run("click DeleteMode", "drag 280 430 320 560", "frames 2");
            StreetPart left = Game.State().RouteElements.OfType<StreetPart>().Single();
            // What lay inside the drag is gone; only the left part of the street stays.
            Assert.Equal(new[] { 37, 37, 46, 6 }, left.Bounds);
            Assert.Empty(Game.GridChildren("SP18"));
        }

        [Fact]
        public void UndoBringsBackTheMapBeforeTheLastChangeAndRedoTheChange()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 2");
            // The grid before the undo, for comparison after the redo.
            string[] cross = Game.GridChildren("");

            Game.Run("click Undo", "frames 2");
            Assert.Single(Game.State().RouteElements);
            Assert.Empty(Game.GridChildren("CR"));

            Game.Run("click Redo", "frames 2");
            Assert.Equal(5, Game.State().RouteElements.Count);
            Assert.Equal(cross, Game.GridChildren(""));
        }

        [Fact]
        public void MapSavedToAFileLoadsBackWithItsStreetsAndCrossing()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 2");
            string[] cross = Game.GridChildren("");
            Game.Run("click SaveFile", "frames 2", "type /town", "button Select", "frames 2");
            Assert.True(File.Exists(Path.Combine(Application.dataPath, "town.xml")));

            // X closes the browser without loading, so the map stays empty.
            Game.Run("click NewFile", "frames 5", "click LoadFile", "frames 2", "button X", "frames 2");
            Assert.Empty(Game.State().RouteElements);

            // a file in the data folder itself: the browser offers no way up out of the data folder
            Game.Run("click LoadFile", "frames 2", "button " + Path.Combine(Application.dataPath, "town.xml"), "button Up one level");
            Assert.Empty(Engine.Errors);
            Game.Run("button Select", "frames 2");
            Assert.Equal(5, Game.State().RouteElements.Count);
            Assert.Equal(cross, Game.GridChildren(""));
        }
    }
}
