using Xunit;

namespace BeautifulPixels.Tests
{
    public class ConnectFourTests
    {
        [Fact]
        public void TheMoveThatConnectsFourFillsTheGridWithTheWinner()
        {
            Drive game = new Drive(new ConnectFourLogic());
            game.Presses("Space", "Right", "Space", "Left", "Space", "Right", "Space", "Left", "Space", "Right", "Space", "Left");

            game.Frames("Space");

            for (int x = 0; x < 7; x++)
                for (int y = 0; y < 6; y++)
                    Assert.Equal(1, game[x, y]);
        }
    }
}
