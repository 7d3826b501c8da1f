using System.Linq;
using Microsoft.Xna.Framework.Graphics;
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

        // Board cells are palette indices: 0 empty, 1 and 2 the players, 5 a node, 6 a supernode;
        // 6 more is powered, 13 more is under the cursor. The 9x9 board starts at grid column 3.
        const int Node = 5, SuperNode = 6, Powered = 6, Cursor = 13;

        /// <summary>
        /// A 9x9 board with its core at (4,4), cleared of the random node, the cursor's piece at
        /// the bottom right.
        /// </summary>
        static Drive Board()
        {
            Drive game = new Drive(new PowerGridLogic(), 1.0, "Size", "9", "Nodes", "1", "SuperNodes", "0", "Players", "2", "TimeLimit", "10");
            for (int x = 0; x < 9; x++)
                for (int y = 0; y < 9; y++)
                    if (game[x + 3, y] != Node + Powered)
                        game.Pixels.PixelGrid[x + 3, y] = game[x + 3, y] >= Cursor ? Cursor : 0;
            // Buttons held at Reset count only once released.
            return game.Frames("");
        }

        static int[] BoardCells(Drive game)
        {
            return Enumerable.Range(0, 81).Select(cell => game[cell % 9 + 3, cell / 9]).ToArray();
        }

        static string Rgb(Drive game, int index)
        {
            return new Color(game.Pixels.Palette[index]).ToString();
        }

        static void Set(Drive game, int x, int y, int value)
        {
            game.Pixels.PixelGrid[x + 3, y] = value;
        }

        [Fact]
        public void APieceOverATakenCellChangesNothing()
        {
            Drive game = Board();
            int taken = System.Array.IndexOf(BoardCells(game), Cursor);
            Set(game, taken % 9, taken / 9, Node + Cursor);
            int[] before = BoardCells(game);

            game.Frames("A");

            Assert.Equal(before, BoardCells(game));
        }

        [Fact]
        public void PowerSpreadsFromTheCoreThroughThePlayersTilesAndNodesAndPicksUpASupernode()
        {
            Drive game = Board();
            // From the core at (3,4): player 1, a node, player 1; a supernode and player 2 beside
            // them; player 1 alone in the corner.
            Set(game, 2, 4, 1);
            Set(game, 1, 4, Node);
            Set(game, 0, 4, 1);
            Set(game, 1, 3, SuperNode);
            Set(game, 2, 3, 2);
            Set(game, 0, 0, 1);

            game.Frames("A");

            Assert.Equal(new[] { 1 + Powered, Node + Powered, 1 + Powered, 0, 2, 1 },
                new[] { game[2 + 3, 4], game[1 + 3, 4], game[0 + 3, 4], game[1 + 3, 3], game[2 + 3, 3], game[0 + 3, 0] });
            // The supernode is player 1's to place: the cursor is now that one cell.
            Assert.Single(BoardCells(game), cell => cell >= Cursor);

            // Over a node it is refused and stays player 1's.
            int cursor = System.Array.FindIndex(BoardCells(game), cell => cell >= Cursor);
            Set(game, cursor % 9, cursor / 9, Node + Cursor);
            game.Frames("").Frames("A");
            Assert.Equal(Node + Cursor, game[cursor % 9 + 3, cursor / 9]);
            Assert.Single(BoardCells(game), cell => cell >= Cursor);
        }

        [Fact]
        public void TheRoundGoesToTheMostPoweredNodesAndATieHasNoWinner()
        {
            Drive tie = Board();
            tie.Presses("Y", "Y").Frames("", 15);
            // Both timer columns run out for the results; the winner's powered colour pulses.
            Assert.All(Enumerable.Range(0, 9), y => Assert.Equal(12, tie[2, y]));
            Assert.Equal(Player1Powered, Rgb(tie, 1 + Powered));
            Assert.Equal("0,26,179,255", Rgb(tie, 2 + Powered));

            Drive ahead = Board();
            Set(ahead, 2, 4, 1);
            Set(ahead, 1, 4, Node);
            ahead.Frames("A").Frames("").Presses("Y", "Y").Frames("", 15);
            Assert.NotEqual(Player1Powered, Rgb(ahead, 1 + Powered));
        }

        [Fact]
        public void TheTurnPassesWhenTimeRunsOut()
        {
            // The cursor's tint: player 1 red, player 2 blue.
            Drive game = Board();
            game.Frames("", 599);
            Assert.Equal("179,102,102,255", Rgb(game, Cursor));

            game.Frames("", 2);

            Assert.Equal("102,102,179,255", Rgb(game, Cursor));
        }
    }
}
