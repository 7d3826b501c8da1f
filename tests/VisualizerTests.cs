using System.Linq;
using Xunit;

namespace BeautifulPixels.Tests
{
    /// <summary>
    /// Each visualizer shows Connect Four after one piece: the grey cursor cell at (0,0) and a red
    /// piece at (0,5) of the 7x6 grid, the rest black (index 0).
    /// </summary>
    public class VisualizerTests
    {
        static string[] OnePiece(int visualizer)
        {
            return Script.Run(Script.Pick(0, visualizer) + Script.Presses("Space", 1));
        }

        [Fact]
        public void BlurBlocksDrawsEveryCellThenBlursTheScreenInTwoPasses()
        {
            string[] frame = OnePiece(0);

            Assert.Equal(1 + 7 * 6 + 2, frame.Length);
            Assert.Equal(@"Draw Visualizer\Textures\White dest=100,50,80,80 color=128,128,128,255 origin=4,4", frame[1]);
            Assert.Equal(@"Draw Visualizer\Textures\White dest=200,50,80,80 color=0,0,0,255 origin=4,4", frame[2]);
            Assert.Equal(@"Draw Visualizer\Textures\White dest=100,550,80,80 color=255,0,0,255 origin=4,4", frame[1 + 5 * 7]);
            Assert.Equal("Draw (back buffer) dest=0,0,800,600 color=255,255,255,255", frame[43]);
            Assert.Equal("Draw (render target) dest=0,0,800,600 color=255,255,255,255", frame[44]);
        }

        [Fact]
        public void HueMapDrawsTheColouredCellsAsSpritesOfTheirHueAndValue()
        {
            Assert.Equal(new[]
            {
                "Clear 77,77,77,255",
                @"Draw Visualizer\Textures\SmileyFaces dest=145,87,85,85 src=32,192,32,32 color=128,128,128,255",
                @"Draw Visualizer\Textures\SmileyFaces dest=145,512,85,85 src=0,0,32,32 color=255,0,0,255",
            }, OnePiece(1));
        }

        [Fact]
        public void ColorSpillBlursTheLastFrameDrawsTheColouredCellsAndBlendsBoth()
        {
            string[] frame = OnePiece(2);

            // The last frame is resolved into the back buffer copy and blurred from there.
            Assert.Equal(8, frame.Length);
            Assert.Equal("Draw (back buffer) dest=0,0,800,600 color=255,255,255,255", frame[0]);
            Assert.Equal("Draw (render target) dest=0,0,800,600 color=255,255,255,255", frame[1]);
            Assert.Equal("Clear 0,0,0,255", frame[2]);
            Assert.Equal(@"Draw Visualizer\Textures\GlowBevelBox dest=100,50,100,100 color=128,128,128,255 origin=16,16", frame[3]);
            Assert.Equal(@"Draw Visualizer\Textures\GlowBevelBox dest=100,550,100,100 color=255,0,0,255 origin=16,16", frame[4]);
            Assert.Equal("Clear 0,0,0,255", frame[5]);
            Assert.StartsWith("Draw (render target) pos=", frame[6]);
            Assert.Contains(" color=245,245,245,245 rotation=", frame[6]);
            Assert.Equal("Draw (back buffer) pos=0,0 color=128,128,128,128", frame[7]);
        }

        [Fact]
        public void HueMapPicksTheRowByHueGreysTheSeventhRowAndTheColumnByValueAndSkipsIndexZero()
        {
            // Gobblets at the start: red and blue home pieces, light and dark grey markers, the
            // yellow cursor; the 15 empty cells of the board are index 0.
            string[] frame = Script.Run(Script.Pick(1, 1) + Script.Hold(""));

            Assert.Equal(36 - 15, frame.Length - 1);
            Assert.Equal(new[]
            {
                "src=0,0,32,32 color=255,0,0,255",
                "src=0,128,32,32 color=0,0,255,255",
                "src=0,32,32,32 color=204,204,0,255",
                "src=32,192,32,32 color=153,153,153,255",
                "src=64,192,32,32 color=102,102,102,255",
            }.OrderBy(line => line), frame.Skip(1).Select(line => line.Substring(line.IndexOf("src="))).Distinct().OrderBy(line => line));
        }

        [Fact]
        public void BlurBlocksTakesTheLargestWholePitchLeavesAFifthAsGapAndCentresTheGrid()
        {
            // Power Grid's 31x25 grid: a pitch of 24 (600 / 25), gaps of 4, blocks of 20 drawn
            // about their centres, and 30 pixels to spare on each side.
            string[] cells = Script.Lines(Script.Run(Script.Pick(2, 0) + Script.Hold("")), @"Draw Visualizer\Textures\White ");

            Assert.Equal(31 * 25, cells.Length);
            Assert.StartsWith(@"Draw Visualizer\Textures\White dest=40,12,20,20 ", cells[0]);
            Assert.StartsWith(@"Draw Visualizer\Textures\White dest=64,12,20,20 ", cells[1]);
            Assert.StartsWith(@"Draw Visualizer\Textures\White dest=760,588,20,20 ", cells[cells.Length - 1]);
        }

        [Fact]
        public void ColorSpillRefusesNamesAndValuesOfDifferentLengths()
        {
            Assert.False(new ColorSpill().Load(new[] { "Blur", "Amplitude" }, new[] { "1" }));
            Assert.False(new ColorSpill().Load(null, null));
            Assert.True(new ColorSpill().Load(new[] { "Blur" }, new[] { "1" }));
        }
    }
}
