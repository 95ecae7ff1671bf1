using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ProjSun.Tests.Game
{
    // Starts the game as a user does (a fresh process of the example host, from MainMenu) with an input script.
    internal static class Game
    {
        public static string Run(params string[] script)
        {
            // The host reads its script from standard input and reports through standard output.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "ProjSun.Example.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using Process process = Process.Start(start);
            process.StandardInput.Write(string.Join("\n", script));
            // Closing the input ends the script, so the host reaches the end of its input and the
            // process exits.
            process.StandardInput.Close();
            // Reading to the end before WaitForExit keeps a full output pipe from blocking both
            // processes.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        // The output of each `screen` command, in order.
        public static string[] Screens(string output) =>
            output.Split("[Screen] scene ").Skip(1).Select(screen => "[Screen] scene " + screen).ToArray();

        // The output of each `map` command, in order.
        public static string[] Maps(string output) =>
            output.Split("[Map] x ").Skip(1).Select(map => string.Concat(Regex.Matches(map, @"\[Map\] .*\n"))).ToArray();

        // The obstacle panel's Uses texts: attractors, repulsors, slides left.
        public static string[] Uses(string screen) =>
            Regex.Matches(screen, @"text Uses: (\d+)").Select(match => match.Groups[1].Value).ToArray();

        // Loads a level from the menu and waits until it is ready.
        public const string Level1 = "button Level1\nframes 70";
        /// <summary>
        /// 70 frames give the level time to load and report ready before the script goes on.
        /// </summary>
        public const string Level2 = "button Level2\nframes 70";
        public const string Level3 = "button Level3\nframes 70";
    }
}
