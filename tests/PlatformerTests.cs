using Xunit;

namespace BeautifulPixels.Tests
{
    public class PlatformerTests
    {
        const string Walk = "Pad.Stick=1,0", Collected = "128,128,0,255";

        static bool IsCoin(string cell)
        {
            return cell.StartsWith("255,255,");
        }

        [Fact]
        public void ThePlayerWalksTakesACoinJumpsTheLavaAndTheEndPadStartsLevel2()
        {
            // The status bar runs down column 0 of the 40x40 grid, a cell a coin of the level.
            string coin = Script.Pick(3, 0) + Script.Hold("", 60) + Script.Hold(Walk, 30);
            string[] cells = Script.Cells(Script.Run(coin));
            Assert.True(IsCoin(cells[0]));
            Assert.Equal(Collected, cells[1 * 40]);
            Assert.Equal(Collected, cells[2 * 40]);

            string level2 = coin + Script.Hold("A " + Walk) + Script.Hold(Walk, 100);
            cells = Script.Cells(Script.Run(level2));
            Assert.Equal(Collected, cells[0]);
            Assert.Equal(Collected, cells[1 * 40]);
            Assert.NotEqual(Collected, cells[2 * 40]);
            Assert.False(IsCoin(cells[2 * 40]));

            Assert.NotEmpty(Script.Lines(Script.Run(level2 + Script.Hold("Pad.Start")), "DrawString"));
        }
    }
}
