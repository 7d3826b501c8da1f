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

            // The board stays up for 1.5 s after the win, then the menu comes back.
            string line = Script.Pick(1, 0) + Moves(CoverMoves) + Moves(ColumnMoves) + Script.Hold("Space");
            Assert.Empty(Script.Lines(Script.Run(line + Script.Hold("", 85)), "DrawString"));
            Assert.NotEmpty(Script.Lines(Script.Run(line + Script.Hold("", 95)), "DrawString"));
        }

        [Fact]
        public void AGameWonJustBeforeAMinuteEndsItsTimeOutAfterIt()
        {
            // The win comes at about 59.4 s of game time.
            Drive game = new Drive(new GobbletsLogic(), 57.5);
            game.Presses(CoverMoves).Presses(ColumnMoves).Frames("Space").Frames("", 85);
            Assert.True(game.Game.IsActive());

            game.Frames("", 10);

            Assert.False(game.Game.IsActive());
        }

        const int Covered = 21, Valid = 22;

        [Fact]
        public void APieceGoesOnlyOverASmallerPieceOfTheOtherPlayerAndNotBackWhereItWasLifted()
        {
            GobbletsLogic logic = new GobbletsLogic();
            Drive game = new Drive(logic);
            // Red's size 4 to (1,1), blue's size 4 to (3,1), red's size 3 to (2,2), blue's size 4
            // to (4,3); red lifts its size 4 from home (0,3).
            game.Presses("Left", "Space", "Space", "Right", "Right", "Right", "Right", "Space", "Left", "Space",
                "Left", "Left", "Left", "Space", "Right", "Down", "Space",
                "Right", "Right", "Right", "Space", "Down", "Space",
                "Left", "Left", "Left", "Left", "Space", "Up", "Right");

            // Over its own size 3 at (2,2), then over blue's size 4 at (3,1): refused.
            Assert.Equal(Covered, game[3, 5]);
            game.Presses("Space");
            Assert.Equal(GobbletsLogic.EGobblet.Player1, logic.Board[2, 2, 2]);
            Assert.Equal(GobbletsLogic.EGobblet.None, logic.Board[2, 2, 3]);
            game.Presses("Right", "Up");
            Assert.Equal(Covered, game[3, 5]);
            game.Presses("Space");
            Assert.Equal(GobbletsLogic.EGobblet.Player2, logic.Board[3, 1, 3]);
            Assert.Equal(GobbletsLogic.EGobblet.Player1, logic.Turn);

            // Dropped on the empty (3,2); blue plays (4,2); red lifts its size 4 from (1,1) and
            // can't put it back there.
            game.Presses("Down");
            Assert.Equal(Valid, game[3, 5]);
            game.Presses("Space", "Right", "Right", "Space", "Space", "Left", "Left", "Left", "Up", "Space");
            Assert.Equal(GobbletsLogic.EGobblet.Player1, logic.Turn);
            Assert.Equal(Covered, game[3, 5]);
            game.Presses("Space");
            Assert.Equal(GobbletsLogic.EGobblet.None, logic.Board[1, 1, 3]);
            Assert.Equal(GobbletsLogic.EGobblet.Player1, logic.Turn);
        }

        [Fact]
        public void PiecesInTheHomeColumnsNeverMakeALine()
        {
            // Red fills (1,1) (2,1) (3,1) beside its home piece at (0,1); blue plays (4,2) and (4,3).
            GobbletsLogic logic = new GobbletsLogic();
            Drive game = new Drive(logic);
            game.Presses("Left", "Space", "Space",
                "Right", "Right", "Right", "Right", "Space", "Down", "Space",
                "Left", "Left", "Left", "Left", "Space", "Right", "Up", "Space",
                "Right", "Right", "Right", "Space", "Down", "Down", "Space",
                "Left", "Left", "Left", "Left", "Space", "Right", "Right", "Up", "Up", "Space");
            Assert.Equal(new[] { GobbletsLogic.EGobblet.Player1, GobbletsLogic.EGobblet.Player1, GobbletsLogic.EGobblet.Player1, GobbletsLogic.EGobblet.Player1 },
                new[] { logic.Board[0, 1, 2], logic.Board[1, 1, 3], logic.Board[2, 1, 3], logic.Board[3, 1, 3] });

            game.Frames("", 120);

            Assert.True(game.Game.IsActive());
        }
    }
}
