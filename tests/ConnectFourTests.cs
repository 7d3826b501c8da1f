using System.Linq;
using Xunit;

namespace BeautifulPixels.Tests
{
    public class ConnectFourTests
    {
        const string Red = "255,0,0,255";

        [Fact]
        public void FourInAColumnFillsTheGridWithTheWinnerThenTheMenuComesBack()
        {
            string win = Script.Pick(0, 0) + Script.Presses("Space", 1)
                + Script.Presses("Right", 1) + Script.Presses("Space", 1) + Script.Presses("Left", 1) + Script.Presses("Space", 1)
                + Script.Presses("Right", 1) + Script.Presses("Space", 1) + Script.Presses("Left", 1) + Script.Presses("Space", 1)
                + Script.Presses("Right", 1) + Script.Presses("Space", 1) + Script.Presses("Left", 1) + Script.Hold("Space");

            string[] cells = Script.Cells(Script.Run(win));
            Assert.Equal(7 * 6, cells.Length);
            Assert.All(cells, cell => Assert.Equal(Red, cell));

            Assert.Empty(Script.Lines(Script.Run(win + Script.Hold("", 85)), "DrawString"));
            Assert.NotEmpty(Script.Lines(Script.Run(win + Script.Hold("", 95)), "DrawString"));
        }
    }
}
