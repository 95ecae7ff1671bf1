/*
 * Plays the tutorial level from one long script and checks its guided steps in order: camera
 * moves, hint texts, spawning, hazard graphics, limited placements and the final arrival at the
 * goal.
 */
using Xunit;

namespace ProjSun.Tests.Game
{
    public class TutorialTests
    {
        [Fact]
        public void TutorialShowsTheWayThenAllowsOnlyTheExpectedPlacementsAndFinallyReleasesThePenguins()
        {
            string output = Game.Run("button Tutorial", "frames 10", "key f3", "frames 190", "screen", "frames 300", "screen",
                "frames 300", "screen", "map", "frames 60", "map",
                "key 2", "frames 1", "screen", "mouse 640 360", "click", "frames 2", "screen",
                "key 2", "mouse 640 538", "click", "frames 2", "screen", "key 3", "mouse 476 259", "click", "frames 70",
                "button FastForward", "button FastForward", "frames 200", "screen");
            string[] screens = Game.Screens(output);
            // Seven screen steps fill screens[0] to screens[6], and the two map steps fill maps[0]
            // and maps[1].
            string[] maps = Game.Maps(output);

            Assert.Contains("camera (0.00, 25.00, -35.00)", screens[0]);
            Assert.Contains("text Hint: Pengweni vychazeji z jeskyne", screens[0]);
            Assert.DoesNotContain("Bear", screens[0]);
            // The camera z goes from -35 to 5 and back to -35 across screens[0] to screens[2],
            // while Spawned goes from 0 / 30 to 30 / 30.
            Assert.Contains("camera (0.00, 25.00, 5.00)", screens[1]);
            Assert.Contains("text Hint: Sem je musis dovest.", screens[1]);
            Assert.Contains("gui Spawned: 0 / 30", screens[1]);

            Assert.Contains("camera (0.00, 25.00, -35.00)", screens[2]);
            Assert.Contains("text Hint: Pengweni zatim cekaji.", screens[2]);
            Assert.Contains("gui Spawned: 30 / 30", screens[2]);
            // Identical maps taken 60 frames apart show the map stays unchanged over that span.
            Assert.Equal(maps[0], maps[1]);

            // Bear carries a tint here while KillerWhale stays plain white.
            Assert.Contains("graphic Bear: RGBA(0.530, 0.810, 0.980, 1.000)", screens[3]);
            Assert.Contains("graphic KillerWhale: RGBA(1.000, 1.000, 1.000, 1.000)", screens[3]);
            Assert.Contains("text Hint: Dobre. Ted poloz repulsor", screens[4]);
            Assert.Equal(new[] { "2", "3", "3" }, Game.Uses(screens[4]));
            Assert.Contains("text Hint: Nakonec poloz slider", screens[5]);

            // From screens[4] to screens[6] the second and third use counts each drop by one after
            // the two later clicks, and once a penguin reaches the goal no hint is shown.
            Assert.Equal(new[] { "2", "2", "2" }, Game.Uses(screens[6]));
            Assert.DoesNotContain("Hint", screens[6]);
            Assert.Matches(@"gui Reached goal: [1-9]", screens[6]);
        }
    }
}
