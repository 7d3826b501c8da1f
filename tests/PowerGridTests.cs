using System.Linq;
using Xunit;

namespace BeautifulPixels.Tests
{
    public class PowerGridTests
    {
        const string Player1Powered = "179,26,0,255", Border = "26,26,26,255";
        const int Width = 25 + 3 * 2;

        /// <summary>
        /// Player 1's piece goes where it touches the core whatever its random shape: at board cell
        /// (13,13), or one cell right for the shapes that cross the core there. Random nodes stay
        /// out of the core's 7x7 box.
        /// </summary>
        static readonly string Place = Script.Pick(2, 0) + Script.Hold("Right", 30) + Script.Hold("Down", 30)
            + Script.Hold("") + Script.Presses("A", 1) + Script.Hold("Right", 5) + Script.Hold("") + Script.Presses("A", 1);

        [Fact]
        public void APiecePoweredFromTheCoreThenBothPassAndAButtonEndsTheRound()
        {
            // Player 2's cursor moves off the piece.
            string placed = Place + Script.Hold("Up", 30) + Script.Hold("");
            Assert.Contains(Player1Powered, Script.Cells(Script.Run(placed)));

            string passed = placed + Script.Presses("Y", 2);
            string[] cells = Script.Cells(Script.Run(passed + Script.Hold("", 5)));
            // The results show: both timer columns run out.
            Assert.All(Enumerable.Range(0, 25), y => Assert.Equal(Border, cells[2 + y * Width]));
            Assert.All(Enumerable.Range(0, 25), y => Assert.Equal(Border, cells[28 + y * Width]));

            Assert.Empty(Script.Lines(Script.Run(passed + Script.Hold("", 100)), "DrawString"));
            Assert.NotEmpty(Script.Lines(Script.Run(passed + Script.Hold("", 100) + Script.Hold("A")), "DrawString"));
        }
    }
}
