/*
 * Drives the editor through typed host commands to check level switches, the main menu's panels
 * and scrolling list, the palette buttons and touch input. Each test boots a fresh editor with
 * Game.StartEditor. It then mixes Game.Run command lines with direct reads of scene objects,
 * PlayerPrefs and the grid state. The private Select helper clicks a list entry by its shown text,
 * then runs one frame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class EditorTests
    {
        [Fact]
        public void ModeButtonLoadsItsLevelWithTheSameMapAndCamera()
        {
            Game.StartEditor();
            // Builds the two-street cross, scrolls by -1 and runs five frames; the grid names and
            // camera position are read only after these frames.
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "scroll -1", "frames 5");
            // The sorted names of the Grid children that start with "SP", kept to compare after
            // the level switch.
            string[] streets = Game.GridChildren("SP");
            // Taken on level 1 so that its x and y can be compared once EditPaths has loaded level
            // 3.
            Vector3 camera = Camera.main.transform.position;
            Assert.NotEmpty(streets);
            // Saves the map under a name typed into the file dialog; the state's area name must
            // then end in ".town".
            Game.Run("click SaveFile", "frames 2", "type /town", "button Select", "frames 2");
            Assert.EndsWith(".town", Game.State().AreaName);

            Game.Run("click EditPaths", "frames 5");

            Assert.Equal(3, Application.loadedLevel);
            Assert.Equal(streets, Game.GridChildren("SP").Where(n => !n.Contains("-E")));  // level 3 adds the lane edges "SP...-E<n>"
            // The cross of two streets must give exactly one Grid child whose name starts with
            // "CR".
            Assert.Single(Game.GridChildren("CR"));
            // The 3 is a precision of three decimal places; only the camera's x and y are checked,
            // not its z.
            Assert.Equal(camera.x, Camera.main.transform.position.x, 3);
            Assert.Equal(camera.y, Camera.main.transform.position.y, 3);
            Assert.EndsWith(".town", Game.State().AreaName);  // the map's own name, not the temporary map's

            // NewFile must go back to level 1 with no street tiles left under Grid.
            Game.Run("click NewFile", "frames 5");
            Assert.Equal(1, Application.loadedLevel);
            Assert.Empty(Game.GridChildren("SP"));

            // The quit flag is checked right after the click, with no frames run.
            Game.Run("click Exit");
            Assert.True(Engine.QuitRequested);
        }

        static void Select(string entry)
        {
            // First throws InvalidOperationException when no label shows that text, so a missing
            // entry fails the test at this call.
            TextLabel label = Object.FindObjectsOfType<TextLabel>().First(l => l.displayText == entry);
            Engine.Click(label.gameObject);
            Engine.Frame();
        }

        [Fact]
        public void MainMenuShowsOnePanelAtATime()
        {
            Game.StartEditor();
            Game.Run("click Menu", "frames 10");
            MainMenuManager manager = Object.FindObjectOfType<MainMenuManager>();
            Assert.True(manager.mainMenu.activeSelf);
            // The menu's parent starts at y 0; once the tutorial list is closed and ten frames
            // have run, it must sit at y 20.
            Assert.Equal(0f, manager.transform.parent.localPosition.y, 3);

            Select("Help");
            Assert.True(manager.helpScreen.activeSelf);
            Assert.False(manager.mainMenu.activeSelf);
            Game.Run("click HelpNext");
            Assert.True(manager.helpScreen2.activeSelf);
            Assert.False(manager.helpScreen.activeSelf);

            // The two back buttons leave the help screens in reverse order and end on the main
            // menu.
            Game.Run("click Help2Back", "click HelpBack");
            Assert.True(manager.mainMenu.activeSelf);
            Select("Tutorials");
            Assert.True(manager.tutorialList.activeSelf);
            // Opening the tutorial list leaves ShowHints at 1, while choosing "Test a map" in the
            // next test leaves it at 0.
            Assert.Equal(1, PlayerPrefs.GetInt("ShowHints"));

            Game.Run("click TutorialListClose", "frames 10");
            Assert.Equal(20f, manager.transform.parent.localPosition.y, 3);
        }

        [Fact]
        public void ListScrollsAndReportsTheValueOfTheSelectedEntry()
        {
            Game.StartEditor();
            Game.Run("click Menu", "frames 2");
            ScrollPane list = Object.FindObjectOfType<ScrollPane>();
            // Before any scrolling, no label shows "Exit" and the list's up button is hidden.
            Assert.DoesNotContain(Object.FindObjectsOfType<TextLabel>(), l => l.displayText == "Exit");
            Assert.False(list.upButton.gameObject.activeSelf);

            // Two clicks down reach the list's end: the up button then shows and the down button
            // hides.
            Game.Run("click MainMenuListDown", "click MainMenuListDown", "frames 2");
            Assert.True(list.upButton.gameObject.activeSelf);
            Assert.False(list.downButton.gameObject.activeSelf);

            Select("Test a map");
            Assert.Equal("ShowLoadDialogTest", list.GetSelectedValue());
            Assert.True(Object.FindObjectOfType<MainMenuManager>().loadDialog.activeSelf);
            // The default of -1 tells an unset key apart from a stored 0.
            Assert.Equal(0, PlayerPrefs.GetInt("ShowHints", -1));
        }

        [Fact]
        public void PaletteButtonSendsItsMessageAndHighlightsAloneInItsGroup()
        {
            Game.StartEditor();
            Game.Run("click Street", "frames 5");
            Cursor cursor = Object.FindObjectOfType<Cursor>();
            // A palette click sets the cursor's street and width and turns on that button's
            // switcher; the next palette click turns the earlier one off.
            Assert.Equal("Street", cursor.CurrentStreet.streetObject.name);
            Assert.Equal(6, cursor.width);
            Assert.True(Game.Find<TextureSwitcher>("Street").isOn);

            Game.Run("click Avenue", "frames 2");
            Assert.Equal("Avenue", cursor.CurrentStreet.streetObject.name);
            Assert.True(Game.Find<TextureSwitcher>("Avenue").isOn);
            Assert.False(Game.Find<TextureSwitcher>("Street").isOn);
        }

        [Fact]
        public void ATouchClicksOnlyTheButtonItEndsOn()
        {
            Game.StartEditor();
            // A touch at screen point 512,384 lands on the grid with no button under it, so the
            // level, the quit flag and the Avenue switch stay unchanged.
            Game.Run("touch 512 384", "frames 5");  // on the grid, no button there
            Assert.Equal(1, Application.loadedLevel);
            Assert.False(Engine.QuitRequested);
            Assert.False(Game.Find<TextureSwitcher>("Avenue").isOn);

            // The Avenue button's world position goes through the HUD camera, not Camera.main, to
            // get the screen point that the touch must hit.
            Vector3 avenue = HUDCamera.GetInstance().WorldToScreenPoint(Game.Find("Avenue").transform.position);
            Game.Run("touch " + avenue.x + " " + avenue.y, "frames 2");
            Assert.Equal("Avenue", Object.FindObjectOfType<Cursor>().CurrentStreet.streetObject.name);
            Assert.True(Game.Find<TextureSwitcher>("Avenue").isOn);
            Assert.Equal(1, Application.loadedLevel);
        }
    }
}
