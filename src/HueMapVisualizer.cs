/*
 * Draws each grid cell with a positive palette index as a tile picked from a sprite sheet by its
 * colour's hue and brightness, tinted with that colour, over the background colour. Initialize
 * sizes and centres the cells from the viewport and grid. LoadGraphicsContent creates the batch
 * and loads the sheet. Render walks the grid and calls SetSrcRect to choose each tile before
 * drawing it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;



namespace BeautifulPixels
{
    class HueMapVisualizer : VisualizerAPI
    {
        GraphicsDeviceManager graphics;
        ContentManager content;

        SpriteBatch Sprites;
        Texture2D SpriteTexture;
      
        PixelAPI Pixels;
        Vector2 ViewportSize;
        Vector2 PixelOffset, GridOffset, PixelSize;

        private int gridwidth, gridheight;
        
        /// <summary>
        /// The sheet is a grid of 32 px square tiles with 4 brightness columns. Rows 0–5 hold hues
        /// and row 6 holds the low-saturation tiles.
        /// </summary>
        int spriteWidth = 32;
        int spritesWide = 4;
        int spritesHigh = 6;
        int desatIndex = 6;
        float satThreshold = .1f;

        Rectangle srcRect;
        Rectangle destRect;

        public void Initialize(GraphicsDeviceManager graphics_, ContentManager content_, PixelAPI Pixels_)
        { 
            graphics = graphics_;
            content = content_;
            Pixels = Pixels_;

            ViewportSize.X = graphics.GraphicsDevice.Viewport.Width;
            ViewportSize.Y = graphics.GraphicsDevice.Viewport.Height;

            gridwidth = Pixels.PixelGrid.GetLength(0);
            gridheight = Pixels.PixelGrid.GetLength(1);

            // Dividing by one more than the grid size leaves a margin, e.g. 800x600 with a 32x24
            // grid gives min(24, 24) = 24.
            int pixelsize = (int)(Math.Min(Math.Floor(ViewportSize.X / (gridwidth+1)), Math.Floor(ViewportSize.Y / (gridheight+1))));
            int pixelgap = (int)(pixelsize * 0.0f);

            PixelSize = new Vector2(pixelsize - pixelgap, pixelsize - pixelgap);
            // With the example: X = 12 + (800-768)/2 = 28 and Y = 12 + (600-576)/2 = 24.
            GridOffset = PixelSize * 0.5f + new Vector2(ViewportSize.X - gridwidth * pixelsize + pixelgap, ViewportSize.Y - gridheight * pixelsize + pixelgap) / 2f;

            PixelOffset = new Vector2(pixelgap, pixelgap) + PixelSize;
            
        }

        public void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                Sprites = new SpriteBatch(graphics.GraphicsDevice);
                SpriteTexture = content.Load<Texture2D>("Visualizer\\Textures\\SmileyFaces");            
            }
        }

        public void UnloadGraphicsContent(bool unloadAllContent)
        {
            
            if (unloadAllContent)
                Sprites.Dispose();
        }

        public void Render(GameTime gametime)
        {
            // The background shows through every cell that is not drawn.
            graphics.GraphicsDevice.Clear(new Color(Pixels.BackgroundColor));            

            Sprites.Begin();

            for (int y = 0; y < gridheight; y++)
            {
                for (int x = 0; x < gridwidth; x++)
                {
                    // destRect and srcRect are fields that are overwritten for each cell.
                    destRect.X = (int)(GridOffset.X + PixelOffset.X * x);
                    destRect.Y = (int)(GridOffset.Y + PixelOffset.Y * y);
                    destRect.Width = (int)PixelSize.X;
                    destRect.Height = (int)PixelSize.Y;

                    int index = Pixels.PixelGrid[x, y];
                    if (index > 0)
                    {
                        Vector3 v3Color = Pixels.Palette[index];
                        Color color = new Color(v3Color);
                        SetSrcRect(ref color);
                        Sprites.Draw(SpriteTexture, destRect, srcRect, color);
                    }
                }
            }
            Sprites.End();
            
        }

        private void SetSrcRect(ref Color color)
        {
            float hue, sat, val;

            PixelAPI.RGBtoHSV(color.R / 255f, color.G / 255f, color.B / 255f, out hue, out sat, out val);
            int spriteY = 0;
            // Colours with saturation below 0.1 use row 6, so the hue is ignored for them.
            if (sat < satThreshold)
            {
                spriteY = desatIndex;
            }
            else
            {
                // Adding half a row's width before scaling rounds to the nearest row and wraps the
                // top end, e.g. hue 0.95 gives (0.95 + 0.083)·6 = 6.2 → 6 % 6 = 0.
                spriteY= (int)((hue + (1/(2f*spritesHigh))) *  spritesHigh) % spritesHigh;
            }
            
            // Brighter colours pick lower columns, e.g. val 0.3 gives 2.8 → 2. val 0 gives 4 % 4 =
            // 0.
            int spriteX = (int)((1.0f - val)*spritesWide) % spritesWide;

            srcRect.Y =  spriteY * spriteWidth;
            srcRect.X = spriteX * spriteWidth;
            srcRect.Width = spriteWidth;
            srcRect.Height = spriteWidth;
        }
 

        public bool Load(string[] paramNames, string[] paramValues)
        {                        
            // This always returns false and ignores every parameter.
            return false;
        }


    }
}
