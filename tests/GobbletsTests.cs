using System.Linq;
using Xunit;

namespace BeautifulPixels.Tests
{
    public class GobbletsTests
    {
        /// <summary>
        /// Player 1 (red) drops its big pieces from the home column, then a smaller one that player
        /// 2 (blue) covers with a bigger; player 1 goes on to fill column 1 while player 2 plays
        /// down column 4.
        /// </summary>
        static readonly string[] CoverMoves =
        {
            "Left", "Space", "Space",
            "Right", "Right", "Right", "Right", "Space", "Space",
            "Left", "Left", "Left", "Left", "Space", "Right", "Down", "Space",
            "Right", "Right", "Right", "Space", "Left", "Left", "Space",
        };
        /// <summary>
        /// Player 1's last move stops before the Space that completes the column.
        /// </summary>
        static readonly string[] ColumnMoves =
        {
            "Left", "Left", "Space", "Space",
            "Right", "Right", "Right", "Right", "Space", "Down", "Space",
            "Left", "Left", "Left", "Left", "Space", "Space",
            "Right", "Right", "Right", "Right", "Space", "Down", "Space",
            "Up", "Left", "Left", "Left", "Left", "Space", "Down",
        };

        static string Moves(string[] moves)
        {
            return string.Concat(moves.Select(move => Script.Presses(move, 1)));
        }

        [Fact]
        public void PiecesDropFromHomeABiggerCoversASmallerAndALineOfFourEndsTheRound()
        {
            string cover = Script.Pick(1, 0) + Moves(CoverMoves) + Script.Presses("Left", 1);
            string[] cells = Script.Cells(Script.Run(cover));
            Assert.Equal("255,0,0,255", cells[1 + 1 * 6]);
            Assert.Equal("0,0,255,255", cells[2 + 2 * 6]);

            string line = Script.Pick(1, 0) + Moves(CoverMoves) + Moves(ColumnMoves) + Script.Hold("Space");
            Assert.Empty(Script.Lines(Script.Run(line), "DrawString"));
            Assert.NotEmpty(Script.Lines(Script.Run(line + Script.Hold("")), "DrawString"));
        }

        [Fact]
        public void AGameWonAcrossAMinuteEndsAfterItsTimeOut()
        {
            Drive game = new Drive(new GobbletsLogic(), 59.0);
            game.Presses(CoverMoves).Presses(ColumnMoves);
            Assert.True(game.Game.IsActive());

            game.Frames("Space").Frames("", 2);

            Assert.False(game.Game.IsActive());
        }
    }
}
