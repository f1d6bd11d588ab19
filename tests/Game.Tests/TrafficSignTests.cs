using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TrafficSignTests
    {
        /// <summary>
        /// Each sign in the state's list order as "name facing position". The asserts compare
        /// ordered arrays, so the order of placing counts.
        /// </summary>
        static string[] Signs()
        {
            return Game.State().TrafficSigns
                .Select(s => s.SignName + " " + s.FacingDirection + " " + s.Position).ToArray();
        }

        [Fact]
        public void SignsPlacedTurnedMovedAndDeletedAreTheMapsAndComeBackAfterALevelChange()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "click TrafficSigns", "frames 5");
            // Stop is the selected button as soon as the sign tool opens, before any palette
            // click.
            Assert.Equal("Stop", Object.FindObjectOfType<TrafficSignButtonsManager>().currentButton.name);

            // GiveWay is dropped twice on the same spot, and the state still holds one GiveWay.
            Game.Run("click SignPalette/GiveWay", "drag 450 384 450 384", "drag 450 384 450 384",
                "click SignPalette/Stop", "drag 570 384 570 384");
            Assert.Equal(new[] { "GiveWay Right (-11.5, -0.5)", "Stop Right (10.5, -0.5)" }, Signs());

            // Rotate turns the sign from Right to Down. The drag then moves it 84 pixels down,
            // which is 16 units: y goes from -0.5 to -16.5.
            Game.Run("click Grid/GiveWay/Rotate", "drag 450 384 450 300", "click Grid/Stop/Delete", "frames 1");
            Assert.Equal(new[] { "GiveWay Down (-11.5, -16.5)" }, Signs());
            Assert.Empty(Game.GridChildren("Stop"));

            Game.Run("click EditPaths", "frames 5");
            TrafficSignStaticIcon icon = Assert.Single(Object.FindObjectsOfType<TrafficSignStaticIcon>());
            Assert.Equal(Direction.Down, icon.FacingDirection);

            // Leaving for EditPaths and coming back rebuilds the placeholders from the state, at
            // the position the state holds.
            Game.Run("click TrafficSigns", "frames 5");
            Assert.Equal(new[] { "GiveWay Down (-11.5, -16.5)" }, Signs());
            Assert.Equal(new Vector2(-11.5f, -16.5f), (Vector2)Assert.Single(Object.FindObjectsOfType<TrafficSignPlaceHolder>()).transform.localPosition);
        }

        [Fact]
        public void SignIsTurnedAcrossTheStreetItIsPlacedOn()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, "drag 512 520 512 250", "click TrafficSigns", "frames 5",
                "drag 450 384 450 384", "drag 512 460 512 460");

            Assert.Equal(new[] { "Stop Right (-11.5, -0.5)", "Stop Up (-0.5, 12.5)" }, Signs());
            // Facing Right stands at 90 degrees and Up at 180. The angles are rounded because
            // eulerAngles carries float error.
            Assert.Equal(new[] { 90f, 180f }, Object.FindObjectsOfType<TrafficSignPlaceHolder>().Select(p => Mathf.Round(p.transform.eulerAngles.z)));
        }
    }
}
