using System.Linq;
using Xunit;

namespace BeautifulPixels.Tests
{
    public class PlatformerTests
    {
        const string Walk = "Pad.Stick=1,0", Collected = "128,128,0,255";

        static bool IsCoin(string cell)
        {
            return cell.StartsWith("255,255,");
        }

        [Fact]
        public void ThePlayerWalksTakesACoinJumpsTheLavaAndTheEndPadStartsLevel2()
        {
            // The status bar runs down column 0 of the 40x40 grid, a cell a coin of the level.
            string coin = Script.Pick(3, 0) + Script.Hold("", 60) + Script.Hold(Walk, 50);
            string[] cells = Script.Cells(Script.Run(coin));
            Assert.True(IsCoin(cells[0]));
            Assert.Equal(Collected, cells[1 * 40]);
            Assert.Equal(Collected, cells[2 * 40]);

            string level2 = coin + Script.Hold("A " + Walk) + Script.Hold(Walk, 80);
            cells = Script.Cells(Script.Run(level2));
            Assert.Equal(Collected, cells[0]);
            Assert.Equal(Collected, cells[1 * 40]);
            Assert.NotEqual(Collected, cells[2 * 40]);
            Assert.False(IsCoin(cells[2 * 40]));

            Assert.NotEmpty(Script.Lines(Script.Run(level2 + Script.Hold("Pad.Start")), "DrawString"));
        }

        // Cell kinds, as the levels' colours become them.
        const string Kinds = ".#SE~RI$c@L";
        const int Wall = 1, Water = 4, Coin = 7, CollectedCoin = 8, Player = 9;

        /// <summary>
        /// Level1 then Level2; the 40x40 window is centred on the player, who starts on the hatch,
        /// so on the first frame, before anything moves, level cell (x, y) is grid cell (x + 7, y + 19).
        /// </summary>
        static Drive Levels()
        {
            return new Drive(new PlatformerLogic(), 1.0, "Level", "Level1", "Level", "Level2");
        }

        static string Row(Drive game, int y)
        {
            return string.Concat(Enumerable.Range(0, 40).Select(x => Kinds[game[x, y]]));
        }

        /// <summary>
        /// Whether the player (grid column 20, rows 20 and 21) stands on the hatch, as it does when
        /// a level starts.
        /// </summary>
        static bool AtTheStart(Drive game)
        {
            return game[20, 22] == 2;
        }

        [Fact]
        public void TheLevelsColoursBecomeTheirKindsOfCell()
        {
            Drive game = Levels().Frames("");

            Assert.Equal("########............@...................", Row(game, 21));
            Assert.Equal("########..~~.......SSS..................", Row(game, 22));
            Assert.Equal("########..L....#........$.$.$...........", Row(game, 30));
            Assert.Equal("###############################RRRIIIEEE", Row(game, 31));
        }

        [Fact]
        public void ACoinTakenLeavesNoMark()
        {
            Drive game = Levels().Frames("");
            Assert.Equal(3, Enumerable.Range(0, 40 * 40).Count(cell => cell % 40 > 0 && game[cell % 40, cell / 40] == Coin));

            game.Frames(Walk, 50);

            Assert.Equal(new[] { Coin, CollectedCoin, CollectedCoin }, new[] { game[0, 0], game[0, 1], game[0, 2] });
            Assert.Equal(2, Enumerable.Range(0, 40 * 40).Count(cell => cell % 40 > 0 && game[cell % 40, cell / 40] == Coin));

            // A screen two cells high shows the bar as far as it fits.
            Drive low = new Drive(new PlatformerLogic(), 1.0, "Level", "Level1", "Height", "2").Frames("");
            Assert.Equal(new[] { CollectedCoin, CollectedCoin }, new[] { low[0, 0], low[0, 1] });
        }

        [Fact]
        public void APlodderOrLavaKillsAndTheLevelRestartsAfterTheFade()
        {
            // Bleeding: the player pulses from red to yellow.
            Drive plodder = Levels().Frames("Pad.Stick=-1,0", 60);
            Assert.Equal(0f, plodder.Pixels.Palette[Player].Z);
            Assert.True(plodder.Pixels.Palette[Player].Y < plodder.Pixels.Palette[Player].X);

            // Charred: from dim grey to dark gold, and the level fades out.
            Drive lava = Levels().Frames(Walk, 70);
            Assert.True(lava.Pixels.Palette[Player].X < 0.75f);
            Assert.True(lava.Pixels.Palette[Wall].X < 0.5f);
            lava.Frames("", 90);
            Assert.False(AtTheStart(lava));

            lava.Frames("", 60);

            Assert.True(AtTheStart(lava));
            Assert.Equal(128 / 255f, lava.Pixels.Palette[Wall].X);
        }

        [Fact]
        public void TheEndPadOfTheLastLevelLeadsBackToTheFirst()
        {
            // Level2 has two coins in the status bar, Level1 three, and only Level1 has water.
            Drive game = Levels().Frames(Walk, 40).Frames("A " + Walk).Frames(Walk, 100).Frames("A " + Walk).Frames(Walk, 29);
            Assert.False(game[0, 2] == Coin || game[0, 2] == CollectedCoin);

            game.Frames(Walk, 60);

            Assert.True(game[0, 2] == Coin || game[0, 2] == CollectedCoin);
            Assert.Contains(Enumerable.Range(0, 40 * 40), cell => game[cell % 40, cell / 40] == Water);
        }
    }
}
