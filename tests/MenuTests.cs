/*
 * Runs the program on frame scripts and reads the text and cell draws of the last frame to check
 * the menu. The menu lists games first, then visualizers under a header naming the chosen game.
 * Entries sit 12 pixels apart from y 260, with the highlighted one white and the rest grey. A
 * picks at each step and B goes back; once both are picked the menu fades and the game's grid is
 * drawn with no text.
 */
using Xunit;

namespace BeautifulPixels.Tests
{
    public class MenuTests
    {
        [Fact]
        public void DownAndAPickAGameBGoesBackToItAndATwiceLoadsThePair()
        {
            // Down once moves the highlight to the second entry at y 272, so A picks Gobblets; one
            // Down in the visualizer list then highlights Hue Map, with Color Spill below it in
            // grey.
            string visualizers = Script.Hold("", Script.MenuOpens) + Script.Presses("Down", 1) + Script.Hold("A")
                + Script.Hold("", Script.StepFades) + Script.Presses("Down", 1);
            string[] frame = Script.Run(visualizers);
            Assert.Contains("DrawString \"Game: Gobblets\" pos=220,220 color=255,255,255,255", frame);
            Assert.Contains("DrawString \"Vizualizer: Hue Map\" pos=220,232 color=255,255,255,255", frame);
            Assert.Contains("DrawString \"Hue Map\" pos=220,272 color=255,255,255,255", frame);
            Assert.Contains("DrawString \"Color Spill\" pos=220,284 color=128,128,128,255", frame);

            // B returns to the game step with Gobblets, the game picked before, still highlighted
            // and still named in the header.
            string games = visualizers + Script.Hold("B") + Script.Hold("", Script.StepFades);
            frame = Script.Run(games);
            Assert.Contains("DrawString \"Game: Gobblets\" pos=220,220 color=255,255,255,255", frame);
            Assert.Contains("DrawString \"Gobblets\" pos=220,272 color=255,255,255,255", frame);
            Assert.Contains("DrawString \"Power Grid\" pos=220,284 color=128,128,128,255", frame);

            // With both picks made and the closing fade over, no text is left and the 36 cell
            // draws match the 6-wide, 6-high Gobblets grid.
            frame = Script.Run(games + Script.Hold("A") + Script.Hold("", Script.StepFades) + Script.Hold("A") + Script.Hold("", Script.MenuCloses));
            Assert.Empty(Script.Lines(frame, "DrawString"));
            Assert.Equal(6 * 6, Script.Cells(frame).Length);
        }

        [Fact]
        public void TheListShowsTheGamesWhileTheMenuFadesInAndOneGameSkipsTheGameStep()
        {
            string[] fading = Script.Run(Script.Hold("", 5));
            // The prefix stops before the colour, which changes while the menu fades in; the
            // visualizer list is not drawn yet.
            Assert.Single(Script.Lines(fading, "DrawString \"Connect Four\" pos=220,260 "));
            Assert.Empty(Script.Lines(fading, "DrawString \"Blur Blocks\""));

            // With one game in the list, the menu opens straight on the visualizer step with its
            // first entry highlighted.
            string[] frame = Script.Run(Script.Hold("", Script.MenuOpens), Script.OneGame);
            Assert.Contains("DrawString \"Vizualizer: Spill\" pos=220,232 color=255,255,255,255", frame);
            Assert.Contains("DrawString \"Spill\" pos=220,260 color=255,255,255,255", frame);
            Assert.Contains("DrawString \"Blocks\" pos=220,272 color=128,128,128,255", frame);
        }

        [Fact]
        public void DownHeldWithTheChoiceOfAGameLeavesTheNextStepAtItsFirstEntry()
        {
            // Two games and one visualizer: the visualizer step shows it, then loads the pair.
            string xml = "<Games><DefaultGame class=\"DebugLogic\"/><DefaultVisualizer class=\"DebugVisualizer\"/>"
                + "<Game name=\"Connect Four\" class=\"ConnectFourLogic\"/><Game name=\"Gobblets\" class=\"GobbletsLogic\"/>"
                + "<Visualizer name=\"Blocks\" class=\"FullScreenEffectVisualizer\"/></Games>";

            // A and Down held in the same frame pick the first game, Connect Four, and the Down
            // does not carry into the visualizer step. That step's lone entry loads without a
            // second A, and the frame has 42 cells.
            string[] frame = Script.Run(Script.Hold("", Script.MenuOpens) + Script.Hold("A Down") + Script.Hold("", Script.StepFades), xml);

            Assert.Empty(Script.Lines(frame, "DrawString"));
            Assert.Equal(7 * 6, Script.Cells(frame).Length);
        }
    }
}
