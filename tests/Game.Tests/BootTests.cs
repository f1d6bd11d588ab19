/*
 * Checks that a boot stays on level 0 while the editor loader waits, then loads level 1 and leaves
 * AutoLoadNextMap 0, DE 0 and EN 1 in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void EditorBootWaitsThenLoadsLevelOne()
        {
            Game.Start();
            EditorLoader loader = Object.FindObjectOfType<EditorLoader>();
            // The loader's waitTime divided by the frame length gives the wait in frames. Five
            // fewer are run here, for example 95 if waitTime were 2 and a frame 0.02, so level 0
            // must still be loaded. Ten more frames then pass the end of the wait.
            Engine.Frames((int)(loader.waitTime / Time.FrameLength) - 5);
            Assert.Equal(0, Application.loadedLevel);
            Engine.Frames(10);
            Assert.Equal(1, Application.loadedLevel);
            Assert.Equal(0, PlayerPrefs.GetInt("AutoLoadNextMap", -1));
            Assert.Equal(0, PlayerPrefs.GetInt("DE", -1));
            Assert.Equal(1, PlayerPrefs.GetInt("EN", -1));
        }
    }
}
