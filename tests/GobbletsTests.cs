using Xunit;

namespace BeautifulPixels.Tests
{
    public class GobbletsTests
    {
        /// <summary>
        /// Player 1 fills column 1 from its home column while player 2 plays down column 4.
        /// </summary>
        public static readonly string[] ColumnWin =
        {
            "Left", "Space", "Space",
            "Right", "Right", "Right", "Right", "Space", "Space",
            "Left", "Left", "Left", "Left", "Space", "Down", "Space",
            "Right", "Right", "Right", "Right", "Space", "Space",
            "Left", "Left", "Left", "Left", "Space", "Down", "Space",
            "Right", "Right", "Right", "Right", "Space", "Down", "Space",
            "Up", "Left", "Left", "Left", "Left", "Space", "Down", "Space",
        };

        [Fact]
        public void AGameWonAcrossAMinuteEndsAfterItsTimeOut()
        {
            Drive game = new Drive(new GobbletsLogic(), 59.0);
            game.Presses(ColumnWin);
            Assert.True(game.Game.IsActive());

            game.Frames("", 60);

            Assert.False(game.Game.IsActive());
        }
    }
}
