/*
 * Calls PixelAPI's static helpers and grid directly, without the harness. InputScript.Hold sets
 * what is held for the next read. One PadState, reset first and passed by ref, carries the earlier
 * held state so that presses and repeats can be told from holds. The other tests check blitting,
 * palette building, alpha cut-out, HSV conversion and colour packing against worked values.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BeautifulPixels.Tests
{
    public class PixelAPITests
    {
        /// <summary>
        /// Holds the tokens for one read and returns the letters of the buttons reported as
        /// pressed, such as "AX".
        /// </summary>
        static string Buttons(int player, ref PixelAPI.PadState state, string held)
        {
            InputScript.Hold(held);
            bool a, b, x, y;
            PixelAPI.CheckButtons(player, out a, out b, out x, out y, ref state);
            return (a ? "A" : "") + (b ? "B" : "") + (x ? "X" : "") + (y ? "Y" : "");
        }

        [Fact]
        public void CheckButtonsCountsAPressOnItsFirstFrameAndNotAButtonHeldSinceReset()
        {
            PixelAPI.PadState state = new PixelAPI.PadState();
            state.Reset();

            // A held from the first read after Reset never counts, even a frame later. After a
            // release, A and X together count on their first frame only, and Pad.Y counts for
            // player 0.
            string[] pressed = new[] { "A", "A", "", "A X", "A X", "", "Pad.Y", "" }.Select(held => Buttons(0, ref state, held)).ToArray();

            Assert.Equal(new[] { "", "", "", "AX", "", "", "Y", "" }, pressed);
            // Player 2 reads pad Two and the keyboard, not pad One.
            Assert.Equal("", Buttons(2, ref state, "Pad.B"));
            Assert.Equal("B", Buttons(2, ref state, "B"));
        }

        [Fact]
        public void CheckDirectionsStepsAtAPressThenEveryFifthFrameAndDropsAPartialStepOnRelease()
        {
            PixelAPI.PadState state = new PixelAPI.PadState();
            state.Reset();

            string steps = string.Concat(new[] { "Right", "Right", "Right", "Right", "Right", "Right", "Right", "", "Right", "Right", "Right", "Right", "Right", "Right" }.Select(held =>
            {
                InputScript.Hold(held);
                bool left, right, up, down;
                PixelAPI.CheckDirections(0, out left, out right, out up, out down, ref state);
                return right ? "R" : ".";
            }));

            // A press at frame 0 steps at once and again at frame 5. The count from frame 6 is
            // lost at the release, so the new press at frame 8 steps at once and next at frame 13.
            Assert.Equal("R....R..R....R", steps);
        }

        [Fact]
        public void BlitClipsAtEachEdgeAndSkipsIndexZeroAndNegativeCells()
        {
            PixelAPI pixels = new PixelAPI(4, 4, 8);
            pixels.ClearGrid(7);
            // Three wide, two high: source[x, y].
            int[,] source = { { 1, 2 }, { 0, -1 }, { 3, 4 } };

            // At (-1,-1) only source row 1 lands: its 4 goes to grid (1,0) and its -1 at (0,0) is
            // skipped. At (2,3) the 1 lands at (2,3) and the 0 at (3,3) is skipped. The last two
            // calls miss the grid entirely.
            pixels.Blit(source, -1, -1);
            pixels.Blit(source, 2, 3);
            pixels.Blit(source, -9, -9);
            pixels.Blit(source, 9, 9);

            string[] rows = Enumerable.Range(0, 4).Select(y => string.Concat(Enumerable.Range(0, 4).Select(x => pixels.PixelGrid[x, y]))).ToArray();
            Assert.Equal(new[] { "7477", "7777", "7777", "7717" }, rows);
        }

        [Fact]
        public void PalettizeBitmapKeepsTheGivenIndicesAndAddsNewColoursAfterThem()
        {
            // The picture's top row: two cells each of sky, cloud, grass, wood and red.
            Texture2D picture = new ContentManager(null).Load<Texture2D>(@"GameLogic\textures\Picture1");
            Color cloud = new Color(new Vector3(240 / 255f, 240 / 255f, 240 / 255f));
            Color[] palette = { Color.TransparentBlack, cloud };
            int[,] grid = null;

            // The null grid comes back 32x32. Given entries keep their indices, so cloud stays 1,
            // and each new colour takes the next free index in the order met: sky 2, grass 3, wood
            // 4, red 5. Sky is reused at the 11th cell.
            PixelAPI.PalettizeBitmap(picture, ref grid, ref palette);

            Assert.Equal(new[] { 32, 32 }, new[] { grid.GetLength(0), grid.GetLength(1) });
            Assert.Equal(new[] { 2, 2, 1, 1, 3, 3, 4, 4, 5, 5, 2 }, Enumerable.Range(0, 11).Select(x => grid[x, 0]));
            Assert.Equal(6, palette.Length);
            Assert.Equal(cloud, palette[1]);
            Assert.Equal(new Vector3(40 / 255f, 80 / 255f, 200 / 255f), PixelAPI.ColorToVec3(palette[2]));
        }

        [Fact]
        public void CutOutAlphaMarksCellsAtOrBelowTheAlphaAsNegative()
        {
            Color[] palette = { Color.TransparentBlack, new Color(new Vector4(1f, 1f, 1f, 0.5f)), Color.White };
            int[,] grid = { { 0 }, { 1 }, { 2 } };

            // Alpha 0 and half alpha both fall at or below 128 and become -1, a value Blit skips;
            // opaque white keeps index 2.
            PixelAPI.CutOutAlpha(ref grid, palette, 128);

            Assert.Equal(new[] { -1, -1, 2 }, new[] { grid[0, 0], grid[1, 0], grid[2, 0] });
        }

        [Fact]
        public void RGBtoHSVGivesGreyAndBlackNoSaturationAndWrapsANegativeHue()
        {
            float hue, sat, val;

            PixelAPI.RGBtoHSV(0.5f, 0.5f, 0.5f, out hue, out sat, out val);
            Assert.Equal(new[] { 0f, 0f, 0.5f }, new[] { hue, sat, val });

            PixelAPI.RGBtoHSV(0f, 0f, 0f, out hue, out sat, out val);
            Assert.Equal(new[] { 0f, 0f, 0f }, new[] { hue, sat, val });

            // Red is the maximum, so the hue is (g - b) / delta = -0.5 of a sixth, which is -1/12
            // of a turn and wraps to 11/12.
            PixelAPI.RGBtoHSV(1f, 0f, 0.5f, out hue, out sat, out val);
            Assert.Equal(11f / 12f, hue, 5);
            Assert.Equal(new[] { 1f, 1f }, new[] { sat, val });
        }

        [Fact]
        public void PackColorPacksOpaqueARGB()
        {
            Color color = Color.TransparentBlack;

            // Channels become bytes with the fraction dropped: 0.5 gives 127.5, so 0x7F, and 0.25
            // gives 63.75, so 0x3F.
            PixelAPI.PackColor(ref color, 1f, 0.5f, 0.25f);

            Assert.Equal(0xFFFF7F3Fu, color.PackedValue);
        }
    }
}
