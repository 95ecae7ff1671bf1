/*
 * Drives the real game on Level 2 with scripted input and checks the camera line of each screen
 * dump. It covers key panning, Shift doubling the speed, edge panning, scroll zoom with its
 * limits, middle-drag yaw and Alt+left-drag pitch.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ProjSun.Tests.Game
{
    // The RTS camera starts at (0, 25, -35), pitch 45°, yaw 0; it moves at 18 m/s (36 with Shift) in unscaled time.
    public class CameraTests
    {
        [Fact]
        public void KeysPanEdgePansScrollZoomsDragRotatesAndEverythingIsClamped()
        {
            string[] camera = Game.Screens(Game.Run(Game.Level2,
                "hold w", "frames 30", "release w", "frames 1", "screen",
                "hold leftshift", "hold d", "frames 30", "release d", "release leftshift", "frames 1", "screen",
                "mouse 2 360", "frames 10", "mouse 640 360", "frames 1", "screen",
                "scroll 240", "frames 1", "screen",
                "scroll -9000", "frames 1", "screen",
                "hold middle", "mouse 700 360", "frames 1", "release middle", "frames 1", "screen",
                "hold leftalt", "hold left", "mouse 700 1000", "frames 1", "release left", "release leftalt", "frames 1", "screen"))
                .Select(screen => Regex.Match(screen, @"camera .*").Value).ToArray();

            // Thirty frames of W move z from −35 to −26, which is 9 m at 18 m/s over 1/60 s
            // frames.
            Assert.Equal("camera (0.00, 25.00, -26.00) euler (45.00, 0.00, 0.00)", camera[0]);
            // Shift doubles the speed: 30 frames at 36 m/s is 18 m along +x.
            Assert.Equal("camera (18.00, 25.00, -26.00) euler (45.00, 0.00, 0.00)", camera[1]);
            // Ten frames with the mouse at the left edge move 3 m toward −x at 18 m/s.
            Assert.Equal("camera (15.00, 25.00, -26.00) euler (45.00, 0.00, 0.00)", camera[2]);
            Assert.Equal("camera (15.00, 16.51, -17.51) euler (45.00, 0.00, 0.00)", camera[3]);
            // A large negative scroll stops at height 45 instead of rising further.
            Assert.Equal("camera (15.00, 45.00, -46.00) euler (45.00, 0.00, 0.00)", camera[4]);
            // A 60-pixel middle drag adds 9° of yaw, and the Alt+left drag downward lowers the
            // pitch to 20°.
            Assert.Equal("camera (15.00, 45.00, -46.00) euler (45.00, 9.00, 0.00)", camera[5]);
            Assert.Equal("camera (15.00, 45.00, -46.00) euler (20.00, 9.00, 0.00)", camera[6]);
        }
    }
}
