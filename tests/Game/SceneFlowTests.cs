/*
 * Drives the game through scripted steps passed to Game.Run and checks scene changes between the
 * menu, the levels and the tutorial, along with quitting, the loading screen, level readiness and
 * the goal-reached menu. Each test builds one step list, then either searches the whole output
 * text or reads the snapshots from Game.Screens, indexed in the order the script's screen steps
 * appear.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ProjSun.Tests.Game
{
    public class SceneFlowTests
    {
        [Fact]
        public void MenuButtonsLoadTheirLevelsAndBackToMenuReturns()
        {
            string[] screens = Game.Screens(Game.Run(
                Game.Level1, "screen", "button BackToMenu", "frames 70", "screen",
                Game.Level2, "screen", "button BackToMenu", "frames 70",
                Game.Level3, "screen", "button BackToMenu", "frames 70",
                "button Tutorial", "frames 70", "screen"));

            // Five screen steps give five snapshots, and the regex takes the word after "scene "
            // up to the comma, so a snapshot without that pattern yields an empty string and fails
            // the sequence.
            Assert.Equal(
                new[] { "Level_1", "MainMenu", "Level_2", "Level_3", "TutorialLevel" },
                screens.Select(screen => Regex.Match(screen, @"scene (\w+),").Groups[1].Value));
        }

        [Fact]
        public void QuitEndsTheProgram()
        {
            string output = Game.Run("button Quit", "frames 10", "screen");

            // The quit must show up as a player log entry in the output.
            Assert.Contains("[Player] Application.Quit", output);
            // The script ends with a screen step, yet the output must hold no [Screen] marker,
            // which shows the run stopped before reaching it.
            Assert.DoesNotContain("[Screen]", output);
        }

        [Fact]
        public void LoadingScreenCountsUpToHundredAndHidesOnceTheLevelIsReady()
        {
            string[] screens = Game.Screens(Game.Run(
                "button Level2", "frames 5", "screen", "frames 10", "screen", "frames 20", "screen", "frames 30", "screen"));

            // The frames steps add up to 5, 15, 35 and 65 before the four snapshots, so the count
            // must reach 100% in the same snapshot that first shows Level_2, and by 65 the loading
            // text must be gone.
            Assert.Contains("text ProgressText: Loading 17%", screens[0]);
            Assert.Contains("text ProgressText: Loading 50%", screens[1]);
            Assert.Contains("scene Level_2", screens[2]);
            Assert.Contains("text ProgressText: Loading 100%", screens[2]);
            Assert.DoesNotContain("Loading", screens[3]);
        }

        // The level is ready once its subscene is baked; the terrain is built, and the next level starts clean.
        [Fact]
        public void ReadyLevelBuildsItsTerrainAndTheNextLevelStartsWithoutTheOldPenguins()
        {
            string output = Game.Run(Game.Level1, "frames 60", "key f3", "frames 1", "screen",
                "button BackToMenu", "frames 70", Game.Level2, "screen");
            string[] screens = Game.Screens(output);

            Assert.Contains("[Log] [TerrainSystem] Initialized with 2 terrain piece(s), 8 total points.", output);
            // The pattern [1-9]\d+ needs at least two digits, so screens[0] must report 10 or more
            // alive in Level 1.
            Assert.Matches(@"gui Alive: [1-9]\d+", screens[0]);
            // screens[1] is taken right after Level 2 loads, and an alive count equal to the full
            // 300 spawned shows nothing from Level 1's count carried over.
            Assert.Contains("gui Spawned: 300 / 300", screens[1]);
            Assert.Contains("gui Alive: 300", screens[1]);
        }

        [Fact]
        public void GoalReachedMenuShowsOnceAPenguinArrivesAndNextLevelLoadsTheNextScene()
        {
            string[] screens = Game.Screens(Game.Run(
                Game.Level1, "button FastForward", "button FastForward", "screen", "frames 120", "screen",
                "button NextLevel", "frames 70", "screen"));

            // Straight after the two FastForward presses no penguin has arrived yet, so the
            // NextLevel button must not be listed at all.
            Assert.DoesNotContain("NextLevel", screens[0]);
            Assert.Contains("button NextLevel: interactable", screens[1]);
            Assert.Contains("scene Level_2", screens[2]);
        }

        [Fact]
        public void NextLevelIsNotInteractableOnTheLastLevel()
        {
            string output = Game.Run(Game.Level3, "button FastForward", "button FastForward", "frames 120", "screen",
                "button NextLevel", "frames 70", "screen");
            string[] screens = Game.Screens(output);

            // On the last level the button is shown but disabled, the click is refused in the log,
            // and the scene stays Level_3.
            Assert.Contains("button NextLevel: not interactable", screens[0]);
            Assert.Contains("[Player] No active, interactable button 'NextLevel'", output);
            Assert.Contains("scene Level_3", screens[1]);
        }
    }
}
