using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ServerTests
    {
        [Fact]
        public void MapSavedOnTheServerIsListedKeyedAndLoadsBack()
        {
            Game.StartEditor(withServer: true);
            // saved to a file first, the map holds the file's name as its area name: "Max &amp; Moritz" in its XML
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "click SaveFile", "frames 2", "type /Max & Moritz", "button Select", "frames 2",
                "click SaveToServer", "frames 10", "click MapNameBox", "type town");
            Assert.Equal("town", Game.Find<TextBox>("MapNameBox").GetText());
            Game.Run("click SaveMap", "frames 2");
            Assert.True(Game.Shown("SaveSuccess"));
            Assert.Equal(new[] { "town" }, DataLogic.GetMapsForCurrentUser(false));
            Assert.Contains("Max &amp; Moritz</AreaName>", DataLogic.LoadMapForCurrentUser("town", false));

            Game.Run("click EditPaths", "frames 5", "click DrawStreets", "frames 5");
            SceneKey key = Object.FindObjectOfType<SceneKey>();
            Assert.Equal(DataLogic.SceneID.ToString(), key.sceneIDDisplay.GetText());
            Assert.Matches("^[0-9]{5}$", key.sceneKeyDisplay.GetText());
            Assert.Equal(DataLogic.GetMapKey(DataLogic.SceneID), key.sceneKey);

            // The map picked in the server list is overwritten, so "town" stays the only map.
            Game.Run("click Street", "drag 300 450 300 550", "click SaveFile", "frames 2", "type /Max & Moritz", "button Select", "frames 2",
                "click SaveToServer", "frames 10", "click ServerMapList/town", "click SaveMap", "frames 2");
            Assert.Equal(new[] { "town" }, DataLogic.GetMapsForCurrentUser(false));
            Assert.Contains("Max &amp; Moritz</AreaName>", DataLogic.LoadMapForCurrentUser("town", false));
            int saved = Game.State().RouteElements.Count;
            // The crossing's five elements plus the third street.
            Assert.Equal(6, saved);

            // NewFile clears the map first, so what comes back can only come from the server.
            Game.Run("click NewFile", "frames 10", "click Menu", "frames 10", "click Load a map", "frames 2", "click ServerLoadList/town", "click LoadMap", "frames 2");
            Assert.True(Game.Shown("LoadSuccess"));
            Assert.Equal(saved, Game.State().RouteElements.Count);
            Assert.Single(Game.GridChildren("CR"));
        }

        [Fact]
        public void WithoutAServerSavingAndLoadingShowTheirErrors()
        {
            Game.StartEditor();
            // Without a server, no save dialog opens and the error shows at once.
            Assert.Null(Game.Find("ServerSaveDialog"));
            Assert.True(Game.Shown("SaveServerError"));

            Game.Run("click Menu", "frames 10", "click Load a map", "frames 2");
            Assert.True(Game.Shown("LoadServerError"));
            Assert.Null(Game.Find("LoadDialog"));
        }
    }
}
