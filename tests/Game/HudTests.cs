/*
 * Runs the game with scripted input and checks HUD state in screen dumps. It covers the obstacle
 * icon highlight and Uses counters, and Reset restoring those counts. It also covers star colours
 * and their absence in the tutorial, fast-forward cycling the time scale through 5, 10 and 1, and
 * the F3 developer panel.
 */
using Xunit;

namespace ProjSun.Tests.Game
{
    public class HudTests
    {
        /// <summary>
        /// Colour of the selected obstacle icon. A deselected icon is White.
        /// </summary>
        private const string Highlight = "RGBA(0.530, 0.810, 0.980, 1.000)";
        private const string White = "RGBA(1.000, 1.000, 1.000, 1.000)";

        [Fact]
        public void ObstacleIconsToggleTheSelectionUsesCountDownAndResetRestartsTheLevel()
        {
            string[] screens = Game.Screens(Game.Run(
                Game.Level2, "button Bear", "screen", "button Bear", "button KillerWhale", "screen",
                "mouse 640 360", "click", "frames 2", "screen", "button Reset", "frames 70", "screen"));

            Assert.Contains($"graphic Bear: {Highlight}", screens[0]);
            Assert.Contains($"graphic Bear: {White}", screens[1]);
            Assert.Contains($"graphic KillerWhale: {Highlight}", screens[1]);
            // The click placed a KillerWhale, so only the second count, repulsors, drops to 2.
            Assert.Equal(new[] { "3", "2", "3" }, Game.Uses(screens[2]));
            // After Reset and 70 frames to reload, all three counts are back to 3.
            Assert.Equal(new[] { "3", "3", "3" }, Game.Uses(screens[3]));
        }

        [Fact]
        public void StarsLightAtTheReachedThresholdsAndAreHiddenInTheTutorial()
        {
            // Two presses give time scale 10, so in 400 frames Level 1 lights the first star but
            // not the second.
            string level = Game.Screens(Game.Run(Game.Level1, "button FastForward", "button FastForward", "frames 400", "screen"))[0];
            string tutorial = Game.Screens(Game.Run("button Tutorial", "frames 70", "screen"))[0];

            Assert.Contains("graphic Star1: RGBA(0.300, 0.850, 0.300, 1.000)", level);
            Assert.Contains($"graphic Star2: {White}", level);
            Assert.DoesNotContain("Star1", tutorial);
        }

        [Fact]
        public void FastForwardCyclesTheTimeScaleAndTheIconColour()
        {
            string[] screens = Game.Screens(Game.Run(
                Game.Level2, "button FastForward", "screen", "button FastForward", "screen", "button FastForward", "screen"));

            Assert.Contains("timeScale 5", screens[0]);
            Assert.Contains("graphic FastForward: RGBA(0.850, 0.450, 0.100, 1.000)", screens[0]);
            Assert.Contains("timeScale 10", screens[1]);
            Assert.Contains("graphic FastForward: RGBA(0.850, 0.100, 0.100, 1.000)", screens[1]);
            // The newline keeps timeScale 1 from matching timeScale 10.
            Assert.Contains("timeScale 1\n", screens[2]);
            Assert.Contains($"graphic FastForward: {White}", screens[2]);
        }

        [Fact]
        public void F3TogglesTheDeveloperHud()
        {
            string[] screens = Game.Screens(Game.Run(Game.Level2, "key f3", "frames 1", "screen", "key f3", "frames 1", "screen"));

            Assert.Contains("gui Developer HUD [F3]", screens[0]);
            Assert.Contains("gui Phase: Running", screens[0]);
            // All 300 penguins have spawned and none is pending by the time the panel is read.
            Assert.Contains("gui Spawned: 300 / 300", screens[0]);
            Assert.Contains("gui Reached goal: 0", screens[0]);
            Assert.Contains("gui Pending spawn: 0", screens[0]);
            // A second F3 hides the panel, so no gui lines remain.
            Assert.DoesNotContain("gui", screens[1]);
        }
    }
}
