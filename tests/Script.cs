using System;
using System.IO;
using System.Linq;
using System.Text;
using BeautifulPixels;
using Xunit;

// The stand-in's input and the console are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeautifulPixels.Tests
{
    /// <summary>
    /// Runs the program's real start, PixelHarness.Run, on a script of frames and hands back the
    /// lines that the last frame drew.
    /// </summary>
    static class Script
    {
        /// <summary>
        /// Frames for the menu to fade in, for a step to fade over, and for the last fade.
        /// </summary>
        public const int MenuOpens = 40, StepFades = 40, MenuCloses = 20;

        /// <summary>
        /// One game, so the menu skips the game step; a Param before any entry, and Params for a
        /// visualizer before the game's and after them.
        /// </summary>
        public const string OneGame = "<Games><Param name=\"Level\" value=\"Picture2\"/>"
            + "<DefaultGame class=\"DebugLogic\"/><DefaultVisualizer class=\"DebugVisualizer\"/>"
            + "<Visualizer name=\"Spill\" class=\"ColorSpill\"><Param name=\"Amplitude\" value=\"0\"/></Visualizer>"
            + "<Game name=\"Puzzle\" class=\"PuzzleGame\"><Param name=\"Level\" value=\"Picture1\"/><Param name=\"ViewPortSize\" value=\"9\"/></Game>"
            + "<Visualizer name=\"Blocks\" class=\"FullScreenEffectVisualizer\"/></Games>";

        public static string Hold(string tokens, int frames = 1)
        {
            return string.Concat(Enumerable.Repeat(tokens + "\n", frames));
        }

        /// <summary>
        /// Opens the menu, goes down to the game and the visualizer and picks both.
        /// </summary>
        public static string Pick(int game, int visualizer)
        {
            return Hold("", MenuOpens) + Presses("Down", game) + Hold("A") + Hold("", StepFades)
                + Presses("Down", visualizer) + Hold("A") + Hold("", MenuCloses);
        }

        public static string Presses(string tokens, int count)
        {
            return string.Concat(Enumerable.Repeat(Hold(tokens) + Hold(""), count));
        }

        public static string[] Run(string script, string gamesXml = null)
        {
            return Run(script, gamesXml, out _);
        }

        /// <summary>
        /// Runs in the program's folder, or in a folder of its own holding the given Games.xml.
        /// </summary>
        public static string[] Run(string script, string gamesXml, out string unread)
        {
            string folder = AppContext.BaseDirectory;
            if (gamesXml != null)
            {
                folder = Path.Combine(Path.GetTempPath(), "BeautifulPixels.Tests." + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "Games.xml"), gamesXml);
            }
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            string working = Directory.GetCurrentDirectory();
            StringReader reader = new StringReader(script);
            StringWriter writer = new StringWriter();
            try
            {
                Directory.SetCurrentDirectory(folder);
                Console.SetIn(reader);
                Console.SetOut(writer);
                using (PixelHarness harness = new PixelHarness())
                    harness.Run();
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
                Directory.SetCurrentDirectory(working);
            }
            unread = reader.ReadToEnd();
            return writer.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.TrimEnd('\r')).ToArray();
        }

        public static string[] Lines(string[] frame, string start)
        {
            return frame.Where(line => line.StartsWith(start)).ToArray();
        }

        /// <summary>
        /// The colours of the cells that Blur Blocks drew, row by row: cell (x, y) of a grid w
        /// wide is [x + y * w].
        /// </summary>
        public static string[] Cells(string[] frame)
        {
            return Lines(frame, @"Draw Visualizer\Textures\White ").Select(line => line.Split("color=")[1].Split(' ')[0]).ToArray();
        }
    }
}
