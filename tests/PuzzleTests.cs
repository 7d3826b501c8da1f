using Xunit;

namespace BeautifulPixels.Tests
{
    public class PuzzleTests
    {
        [Fact]
        public void ViewPortSizeSizesTheGrid()
        {
            PuzzleGame game = new PuzzleGame();
            game.Load(new[] { "Level", "ViewPortSize" }, new[] { "Picture1", "15" });
            int x, y, paletteSize;

            game.GetSizeRequirements(out x, out y, out paletteSize);

            Assert.Equal(15, x);
            Assert.Equal(15, y);
        }
    }
}
