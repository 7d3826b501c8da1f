/*
 * Xunit tests that drive the game through Script.Run with scripted button holds and an optional
 * games XML, then check the drawn frame lines. They cover the start menu, Escape quitting, entries
 * whose class names match no type, and how params are applied.
 */
using System.Linq;
using Xunit;

namespace BeautifulPixels.Tests
{
    public class StartTests
    {
        const string DebugCell = @"Draw Visualizer\Textures\White dest=";

        [Fact]
        public void StartShowsTheMenuOverTheDebugPatternAndEscapeQuits()
        {
            string unread;
            // The script waits for the menu, presses Escape, then holds nothing for 5 more steps;
            // the test expects those 5 lines back in unread.
            string[] frame = Script.Run(Script.Hold("", Script.MenuOpens) + Script.Hold("Escape") + Script.Hold("", 5), null, out unread);

            Assert.Contains("DrawString \"Game: Connect Four\" pos=220,220 color=255,255,255,255", frame);
            Assert.Contains("DrawString \"Vizualizer: Blur Blocks\" pos=220,232 color=255,255,255,255", frame);
            // The debug game's 16x12 grid in 50 pixel cells, every palette colour in it.
            string[] cells = Script.Lines(frame, DebugCell);
            Assert.Equal(16 * 12, cells.Length);
            // Distinct colours are counted by cutting each cell line from "color=" onward.
            Assert.Equal(8, cells.Select(line => line.Substring(line.IndexOf("color="))).Distinct().Count());
            Assert.Equal(5, unread.Count(c => c == '\n'));
        }

        [Fact]
        public void AClassNoTypeHasRunsTheDebugGameUntilAButtonBringsTheMenuBack()
        {
            string games = "<Games><DefaultGame class=\"DebugLogic\"/><DefaultVisualizer class=\"DebugVisualizer\"/>"
                + "<Game name=\"One\" class=\"ConnectFourLogic\"/><Game name=\"Missing\" class=\"NoSuchGame\"/>"
                + "<Visualizer name=\"Hues\" class=\"HueMapVisualizer\"/><Visualizer name=\"Lost\" class=\"NoSuchVisualizer\"/></Games>";
            // Pick(1, 1) chooses the entries named Missing and Lost, whose classes match no type,
            // yet the debug grid is still drawn with no menu text.
            string play = Script.Pick(1, 1) + Script.Hold("", 30);

            string[] playing = Script.Run(play, games);
            Assert.Empty(Script.Lines(playing, "DrawString"));
            Assert.Equal(16 * 12, Script.Lines(playing, DebugCell).Length);

            // The same script plus a B press must bring the menu back while the debug grid stays
            // on screen.
            string[] back = Script.Run(play + Script.Hold("B") + Script.Hold("", 2), games);
            Assert.Single(Script.Lines(back, "DrawString \"Game: One\""));
            Assert.Equal(16 * 12, Script.Lines(back, DebugCell).Length);
        }

        [Fact]
        public void ParamsGoToTheEntryTheyFollowAndOneBeforeAnyEntryIsIgnored()
        {
            string[] frame = Script.Run(Script.Hold("", Script.MenuOpens) + Script.Hold("A") + Script.Hold("", Script.MenuCloses), Script.OneGame);

            // The puzzle's 9x9 viewport over Picture1 (its cell (5,5) is cloud, Picture2's is sky).
            string[] cells = Script.Lines(frame, @"Draw Visualizer\Textures\GlowBevelBox ");
            Assert.Equal(9 * 9, cells.Length);
            // Cells are in row-major order 9 wide, so cell (5,5) is index 5 + 5 * 9 = 50.
            Assert.Contains("color=240,240,240,255", cells[5 + 5 * 9]);
            // Amplitude 0: Color Spill draws the last frame back with no drift from its origin.
            string blend = Script.Lines(frame, "Draw (render target) pos=").Single();
            // The text after "pos=" up to the next space must equal the text after "origin=".
            Assert.Equal(blend.Split("pos=")[1].Split(' ')[0], blend.Split("origin=")[1]);
        }
    }
}
