/*
 * Initialize reads the viewport and grid sizes once, so both must be final by then.
 * LoadGraphicsContent(true) must run before Render, which clears to the background colour and then
 * tints the loaded texture over one square per cell.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BeautifulPixels
{
    /// <summary>
    /// The plainest visualizer, the default and the fallback: every cell is a square of its palette
    /// colour, at the largest whole size that fits, with the grid centred.
    /// </summary>
    class DebugVisualizer : VisualizerAPI
    {
        GraphicsDeviceManager graphics;
        ContentManager content;

        SpriteBatch Sprites;
        Texture2D SpriteTexture;

        PixelAPI Pixels;
        Vector2 GridOffset;
        int PixelSize;

        private int gridwidth, gridheight;

        Rectangle destRect;

        public void Initialize(GraphicsDeviceManager graphics_, ContentManager content_, PixelAPI Pixels_)
        {
            graphics = graphics_;
            content = content_;
            Pixels = Pixels_;

            float viewportWidth = graphics.GraphicsDevice.Viewport.Width;
            float viewportHeight = graphics.GraphicsDevice.Viewport.Height;

            gridwidth = Pixels.PixelGrid.GetLength(0);
            gridheight = Pixels.PixelGrid.GetLength(1);

            // The side is the smaller of the two whole-number fits: an 800 by 600 viewport and a 7
            // by 6 grid give floor(114.3) and floor(100), so 100. A grid with more cells across
            // than the viewport has pixels gets 0.
            PixelSize = (int)(Math.Min(Math.Floor(viewportWidth / gridwidth), Math.Floor(viewportHeight / gridheight)));
            // Half the unused space goes on each side: (800 - 700) / 2 = 50 across and 0 down in
            // that example.
            GridOffset = new Vector2(viewportWidth - gridwidth * PixelSize, viewportHeight - gridheight * PixelSize) / 2f;
        }

        public void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                Sprites = new SpriteBatch(graphics.GraphicsDevice);
                SpriteTexture = content.Load<Texture2D>("Visualizer\\Textures\\White");
            }
        }

        public void UnloadGraphicsContent(bool unloadAllContent)
        {
            if (unloadAllContent)
                Sprites.Dispose();
        }

        public void Render(GameTime gametime)
        {
            graphics.GraphicsDevice.Clear(new Color(Pixels.BackgroundColor));

            Sprites.Begin();

            for (int y = 0; y < gridheight; y++)
            {
                for (int x = 0; x < gridwidth; x++)
                {
                    destRect.X = (int)GridOffset.X + PixelSize * x;
                    destRect.Y = (int)GridOffset.Y + PixelSize * y;
                    destRect.Width = PixelSize;
                    destRect.Height = PixelSize;

                    // Each cell value indexes the palette, so it must lie from 0 to the palette
                    // length minus one.
                    Sprites.Draw(SpriteTexture, destRect, new Color(Pixels.Palette[Pixels.PixelGrid[x, y]]));
                }
            }
            Sprites.End();
        }

        public bool Load(string[] paramNames, string[] paramValues)
        {
            return false;
        }
    }
}
