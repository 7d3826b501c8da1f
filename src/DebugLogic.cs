using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BeautifulPixels
{
    /// <summary>
    /// The default game, run behind the menu and in place of a game whose class is not found. A
    /// test pattern moves with game time so every palette entry shows; a new press of A, B, X or Y
    /// ends it.
    /// </summary>
    class DebugLogic : GameLogicAPI
    {
        private bool Active;
        PixelAPI PixelMaster;
        private int Width, Height;
        private PixelAPI.PadState PadState;
        /// <summary>
        /// The pattern moves one cell this many times a second.
        /// </summary>
        private float StepsPerSecond = 4.0f;

        public void GetSizeRequirements(out int X, out int Y, out int PaletteSize)
        {
            X = 16;
            Y = 12;
            PaletteSize = 8;
        }

        public void Initialize(PixelAPI PixelMaster_, ContentManager content_)
        {
            PixelMaster = PixelMaster_;
            Active = true;

            Width = PixelMaster.PixelGrid.GetLength(0);
            Height = PixelMaster.PixelGrid.GetLength(1);

            //set up the palette: black, the primaries, the secondaries and white
            for (int i = 0; i < PixelMaster.Palette.Length; i++)
            {
                PixelMaster.Palette[i] = new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1);
            }
        }

        public bool IsActive()
        {
            return Active;
        }

        public void Reset()
        {
            Active = true;
            // Buttons already held at reset do not count as a press.
            PadState.Reset();
            PixelMaster.ClearGrid(0);
        }

        public void Update(GameTime Time)
        {
            bool A, B, X, Y;
            PixelAPI.CheckButtons(0, out A, out B, out X, out Y, ref PadState);
            if (A || B || X || Y)
            {
                Active = false;
            }

            // Diagonal stripes of every palette index, shifted one cell each step.
            int Shift = (int)(Time.TotalGameTime.TotalSeconds * StepsPerSecond);
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    PixelMaster.PixelGrid[x, y] = (x + y + Shift) % PixelMaster.Palette.Length;
                }
            }
        }

        /// <summary>
        /// Takes no parameters.
        /// </summary>
        public bool Load(string[] paramNames, string[] paramValues)
        {
            return false;
        }
    }
}
