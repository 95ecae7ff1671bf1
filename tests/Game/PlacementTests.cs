/*
 * Places obstacles in Level 2 through scripted keys, mouse moves and clicks, and checks preview
 * renderer colours, the Uses counters and the text map. Keys 1, 2 and 3 select the attractor,
 * repulsor and slide, matching the order of the Uses counters. Pixel targets follow the camera
 * mapping given above.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ProjSun.Tests.Game
{
    // The level camera looks from (0, 25, -35) at 45°: pixel (640, 360) is the ground at (0, 0, -10), (640, 464) is
    // (0, 0, 0), (640, 538) is (0, 0, 10), (743, 464) is the rock at (7, 0, 0), (358, 360) is the water at (-16, 0, -10).
    public class PlacementTests
    {
        /// <summary>
        /// Colour of the footprint preview over a free spot.
        /// </summary>
        private const string Valid = "renderer Footprint: RGBA(0.380, 0.950, 1.000, 0.950)";
        /// <summary>
        /// Colour of the slide preview over a free spot.
        /// </summary>
        private const string ValidSlide = "renderer Slide: RGBA(0.450, 0.750, 1.000, 0.340)";
        /// <summary>
        /// Colour of the same footprint preview where placement is refused.
        /// </summary>
        private const string Invalid = "renderer Footprint: RGBA(1.000, 0.450, 0.450, 0.950)";

        [Fact]
        public void AKeySelectsAndAClickOnLandPlacesWithAValidPreview()
        {
            string output = Game.Run(Game.Level2, "key 1", "mouse 640 360", "frames 1", "screen", "click", "frames 2", "screen", "map");
            string[] screens = Game.Screens(output);

            Assert.Contains(Valid, screens[0]);
            Assert.Equal(new[] { "2", "3", "3" }, Game.Uses(screens[1]));
            // The cursor now rests on the new attractor, so the preview shows the refused colour.
            Assert.Contains(Invalid, screens[1]);
            // The text map shows an A for the placed attractor.
            Assert.Contains("[Map] ~......A.....~", output);
        }

        [Fact]
        public void ClicksOnWaterOnAnObstacleOrOverAnotherInfluencerAreRefused()
        {
            string[] screens = Game.Screens(Game.Run(Game.Level2, "key 2",
                "mouse 358 360", "click", "frames 2", "screen",
                "mouse 743 464", "click", "frames 2", "screen",
                "mouse 640 360", "click", "frames 2", "click", "frames 2", "screen"));

            // The water at (−16, 0, −10) is refused, so repulsor uses stay at 3.
            Assert.Equal("3", Game.Uses(screens[0])[1]);
            // The rock at (7, 0, 0) is refused too.
            Assert.Equal("3", Game.Uses(screens[1])[1]);
            // Of two clicks on the same spot only the first places.
            Assert.Equal("2", Game.Uses(screens[2])[1]);
        }

        [Fact]
        public void AKindPastItsLimitCannotBeSelectedOrPlaced()
        {
            string[] screens = Game.Screens(Game.Run(Game.Level2, "key 2",
                "mouse 640 360", "click", "frames 2", "mouse 640 464", "click", "frames 2", "mouse 640 538", "click", "frames 2",
                "screen", "key 2", "mouse 640 300", "click", "frames 2", "screen"));

            // Three repulsors at three separate spots use up all three.
            Assert.Equal("0", Game.Uses(screens[0])[1]);
            Assert.Equal("0", Game.Uses(screens[1])[1]);
            // Pressing 2 with no uses left selects nothing, so no preview renderer appears and the
            // later click places nothing.
            Assert.DoesNotContain("renderer", screens[1]);
        }

        // A slide beside the attractor, at (4.5, 0, -17), clears it; Q turns it 15° over it, E back. Escape and a
        // right click clear the selection.
        [Fact]
        public void QAndETurnTheSlideAndEscapeOrRightClickCancel()
        {
            string[] screens = Game.Screens(Game.Run(Game.Level2, "key 1", "mouse 640 360", "click", "frames 2",
                "key 3", "mouse 732 259", "frames 1", "screen", "key q", "frames 2", "screen", "key e", "frames 2", "screen", "key escape", "frames 1", "screen", "key 3", "frames 1", "click right", "frames 1", "screen"));

            Assert.Contains(ValidSlide, screens[0]);
            // After Q the slide preview has the red refused colour, and after E it is valid again.
            Assert.Contains("renderer Slide: RGBA(1.000, 0.280, 0.280, 0.550)", screens[1]);
            Assert.Contains(ValidSlide, screens[2]);
            foreach (string cancelled in screens.Skip(3))
            {
                Assert.DoesNotContain("renderer", cancelled);
                // The slide icon is white again, so the selection is cleared.
                Assert.Contains("graphic IceSlide: RGBA(1.000, 1.000, 1.000, 1.000)", cancelled);
            }
        }
    }
}
