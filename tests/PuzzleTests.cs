/*
 * Plays the picture puzzle through the menu script and through Drive, checking the viewport's
 * cells. The arrows scroll a picture, Y moves to the next picture or ends the game, and
 * ViewPortSize sets the size of the grid.
 */
using System.Linq;
using Xunit;

namespace BeautifulPixels.Tests
{
    public class PuzzleTests
    {
        const string Sky = "40,80,200,255", Cloud = "240,240,240,255", Wood = "120,80,40,255";

        [Fact]
        public void TheArrowsScrollThePictureAndYShowsTheNextUntilTheLast()
        {
            // Picture1's top row is stripes two cells wide: sky, cloud, grass, wood, red. Picture2's
            // runs the other way, so it meets the same colours in another order.
            string picture1 = Script.Pick(4, 0);
            Assert.Equal(Sky, Script.Cells(Script.Run(picture1 + Script.Hold("")))[0]);

            string scrolled = picture1 + Script.Presses("Right", 3);
            string[] cells = Script.Cells(Script.Run(scrolled));
            // The default viewport is 21x21, so cell (10,15) sits at index 10 + 15 * 21.
            Assert.Equal(21 * 21, cells.Length);
            Assert.Equal(Cloud, cells[0]);
            Assert.Equal(Sky, cells[10 + 15 * 21]);

            string picture2 = scrolled + Script.Presses("Y", 1);
            Assert.Equal(Wood, Script.Cells(Script.Run(picture2))[10 + 15 * 21]);

            // Y on the last picture ends the game, so DrawString lines return as the menu comes
            // back.
            Assert.NotEmpty(Script.Lines(Script.Run(picture2 + Script.Hold("Y")), "DrawString"));
        }

        [Fact]
        public void WithNoLevelTheGridStaysBlankAndYEndsTheGame()
        {
            Drive game = new Drive(new PuzzleGame(), 0, "ViewPortSize", "9").Frames("Right");
            Assert.All(Enumerable.Range(0, 81), cell => Assert.Equal(0, game[cell % 9, cell / 9]));

            game.Frames("").Frames("Y");

            Assert.False(game.Game.IsActive());
        }

        [Fact]
        public void ViewPortSizeSizesTheGrid()
        {
            PuzzleGame game = new PuzzleGame();
            // Names and values are parallel arrays, and the size asked for is square, 15 by 15.
            game.Load(new[] { "Level", "ViewPortSize" }, new[] { "Picture1", "15" });
            int x, y, paletteSize;

            game.GetSizeRequirements(out x, out y, out paletteSize);

            Assert.Equal(15, x);
            Assert.Equal(15, y);
        }

        [Fact]
        public void TheScrollStopsOneBlankLineBeyondEachEdge()
        {
            // Picture1 is 32x32 in the 21x21 viewport; its colours are indices 1 (sky) to 5.
            Drive game = new Drive(new PuzzleGame(), 0, "Level", "Picture1", "ViewPortSize", "21");

            game.Frames("Right", 20).Frames("Down", 20);
            // Indices here are never negative, so a zero sum means both cells are blank. The
            // scroll has reached one blank column and row past the far edges, with picture colour
            // 3 just inside them.
            Assert.All(Enumerable.Range(0, 21), i => Assert.Equal(0, game[20, i] + game[i, 20]));
            Assert.Equal(3, game[19, 19]);

            game.Frames("Left", 40).Frames("Up", 40);
            Assert.All(Enumerable.Range(0, 21), i => Assert.Equal(0, game[0, i] + game[i, 0]));
            // At the near corner, sky (index 1) sits just inside the blank row and column.
            Assert.Equal(1, game[1, 1]);
        }
    }
}
