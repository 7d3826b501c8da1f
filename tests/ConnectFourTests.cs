/*
 * Plays Connect Four in two ways: Script strings run as the whole program's input, with the
 * printed draw calls checked for cell colours and menu text, and Drive feeds input straight to a
 * ConnectFourLogic and reads its grid. In that grid red pieces hold 1 and blue pieces 2, y = 5 is
 * the bottom row, and a finished round fills the grid with the winner's value or clears it.
 */
using System.Linq;
using Xunit;

namespace BeautifulPixels.Tests
{
    public class ConnectFourTests
    {
        /// <summary>
        /// Red as the stub's Color prints it, R,G,B,A.
        /// </summary>
        const string Red = "255,0,0,255";

        [Fact]
        public void FourInAColumnFillsTheGridWithTheWinnerThenTheMenuComesBack()
        {
            // Right and Left move the drop between columns 0 and 1, so red stacks four in column 0
            // while blue stacks three in column 1; the fourth red drop is made with Space held.
            string win = Script.Pick(0, 0) + Script.Presses("Space", 1)
                + Script.Presses("Right", 1) + Script.Presses("Space", 1) + Script.Presses("Left", 1) + Script.Presses("Space", 1)
                + Script.Presses("Right", 1) + Script.Presses("Space", 1) + Script.Presses("Left", 1) + Script.Presses("Space", 1)
                + Script.Presses("Right", 1) + Script.Presses("Space", 1) + Script.Presses("Left", 1) + Script.Hold("Space");

            string[] cells = Script.Cells(Script.Run(win));
            Assert.Equal(7 * 6, cells.Length);
            Assert.All(cells, cell => Assert.Equal(Red, cell));

            // With 85 idle frames after the win no text is drawn yet, and with 95 it is, so the
            // menu returns between them.
            Assert.Empty(Script.Lines(Script.Run(win + Script.Hold("", 85)), "DrawString"));
            Assert.NotEmpty(Script.Lines(Script.Run(win + Script.Hold("", 95)), "DrawString"));
        }

        [Fact]
        public void AFullBoardWithNoFourEndsTheRoundBlank()
        {
            // The columns of the 42 drops, red first; no four in a row is ever made.
            Drive game = new Drive(new ConnectFourLogic());
            int column = 0;
            foreach (char drop in "532315310141250566206042303423260411544566")
            {
                // The cursor walks from the last column to the next drop: from 0 to 5 takes five
                // Rights, then from 5 to 3 two Lefts.
                game.Presses(Drive.Times(drop - '0' > column ? "Right" : "Left", System.Math.Abs(drop - '0' - column)));
                column = drop - '0';
                game.Presses("Space");
            }
            Assert.All(Enumerable.Range(0, 7 * 6), cell => Assert.Equal(0, game[cell % 7, cell / 7]));

            game.Frames("", 95);

            Assert.False(game.Game.IsActive());
        }

        [Fact]
        public void AFullColumnTakesNoPieceAndADiagonalFourWins()
        {
            Drive full = new Drive(new ConnectFourLogic());
            full.Presses(Drive.Times("Space", 7)).Presses("Right", "Space");
            // Red and blue alternate up column 0; the seventh drop is refused and red still moves.
            Assert.Equal(new[] { 2, 1, 2, 1, 2, 1 }, Enumerable.Range(0, 6).Select(y => full[0, y]));
            Assert.Equal(1, full[1, 5]);

            // Red builds (0,5) (1,4) (2,3) (3,2) over blue's pieces.
            Drive diagonal = new Drive(new ConnectFourLogic());
            diagonal.Presses("Space", "Right", "Space", "Space", "Right", "Space", "Right", "Space", "Left", "Space", "Space",
                "Right", "Space", "Right", "Right", "Right", "Space", "Left", "Left", "Left", "Space", "Space");
            Assert.All(Enumerable.Range(0, 7 * 6), cell => Assert.Equal(1, diagonal[cell % 7, cell / 7]));
        }
    }
}
