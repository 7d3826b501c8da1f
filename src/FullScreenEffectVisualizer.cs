/*
 * Draws a grid of palette-coloured squares from PixelAPI onto the screen, then blurs the result
 * with a two-pass Gaussian shader. Initialize stores the device and content manager and fixes the
 * grid layout from the viewport and grid size. LoadGraphicsContent then loads the sprite texture
 * and effect, creates the back-buffer copy and render targets, and fills the blur weights and
 * offsets. Each frame, Render draws the squares to the back buffer, copies that into a texture,
 * blurs it horizontally into RenderTarget1, and blurs that vertically back onto the screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BeautifulPixels
{
    class FullScreenEffectVisualizer : VisualizerAPI
    {
        GraphicsDeviceManager graphics;
        ContentManager content;

        SpriteBatch Sprites;
        Texture2D SpriteTexture;

        PixelAPI Pixels;
        public void Initialize(GraphicsDeviceManager graphics_, ContentManager content_, PixelAPI Pixels_)
        {
            graphics = graphics_;
            content = content_;

            Pixels = Pixels_;
            ViewportSize.X = graphics.GraphicsDevice.Viewport.Width;
            ViewportSize.Y = graphics.GraphicsDevice.Viewport.Height;

            gridwidth = Pixels.PixelGrid.GetLength(0);
            gridheight = Pixels.PixelGrid.GetLength(1);

            // Cell size is the largest whole number of screen pixels per grid cell that fits both
            // axes; e.g. an 800x600 viewport and a 32x24 grid give 25 on each axis, so the cell is
            // 25 pixels.
            float pixelsize_pixel_x = (float)Math.Floor(ViewportSize.X / gridwidth);
            float pixelsize_pixel_y = (float)Math.Floor(ViewportSize.Y / gridheight);
            float pixelsize_pixel = Math.Min((int)pixelsize_pixel_x, (int)pixelsize_pixel_y);

            // With a 25-pixel cell, 20% truncates to a 5-pixel gap.
            int pixel_offset = (int)(pixelsize_pixel * 0.2f); // Leave some space, which acts as "borders"

            // In that example each square is 20 pixels wide: the cell minus the gap.
            PixelSize = new Vector2(pixelsize_pixel - pixel_offset, pixelsize_pixel - pixel_offset);
            // The squares span gridwidth cells minus one trailing gap, so the gap is added back
            // before halving the leftover space; this centres the squares themselves.
            GridOffset.X = ViewportSize.X - gridwidth * pixelsize_pixel + pixel_offset;
            GridOffset.Y = ViewportSize.Y - gridheight * pixelsize_pixel + pixel_offset;
            GridOffset /= 2;
            // Half a square is added because RenderSprites draws with the origin at the texture
            // centre, which puts each rectangle's centre at the computed position; the example
            // gives 2.5 + 10 = 12.5 for the first centre.
            GridOffset += PixelSize / 2;

            // Stride between square centres is the gap plus the square, i.e. the 25-pixel cell
            // again.
            PixelOffset = new Vector2(pixel_offset, pixel_offset) + PixelSize;
        }

        /// <summary>
        /// The sprite batch, texture and blur effect are created only when loadAllContent is set.
        /// The back-buffer copy, render targets and blur tables are rebuilt on every call, sized to
        /// the current back buffer, matching UnloadGraphicsContent, which disposes them every time.
        /// </summary>
        public void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                Sprites = new SpriteBatch(graphics.GraphicsDevice);
                SpriteTexture = content.Load<Texture2D>(@"Visualizer\Textures\White");

                // Load fullscreen effects
                GaussianBlur = content.Load<Effect>(@"Visualizer\Effects\GaussianBlur");
            }

            SpriteCenter.X = SpriteTexture.Width / 2.0f;
            SpriteCenter.Y = SpriteTexture.Height / 2.0f;

            // Get our surface format
            PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;

            // Create our texture, render targets, and fullscreen rectangle
            BackBuffer = new Texture2D(graphics.GraphicsDevice, width, height,
                1, ResourceUsage.ResolveTarget, format, ResourceManagementMode.Manual);
            RenderTarget1 = new RenderTarget2D(graphics.GraphicsDevice, width, height, 1, format);
            RenderTarget2 = new RenderTarget2D(graphics.GraphicsDevice, width, height, 1, format);

            FullscreenRect = new Rectangle(0, 0, RenderTarget1.Width, RenderTarget1.Height);

            // Must run after the targets exist, since offsets are divided by RenderTarget1's size,
            // and after the effect is loaded, since it reads the effect's parameters.
            ComputeBlurParameters();
        }
        public void UnloadGraphicsContent(bool unloadAllContent)
        {
            if (unloadAllContent)
                Sprites.Dispose();
            BackBuffer.Dispose();
            RenderTarget1.Dispose();
            RenderTarget2.Dispose();
        }
        /// <summary>
        /// Order matters: the blur reads whatever RenderSprites left in the back buffer.
        /// </summary>
        public void Render(GameTime gametime)
        {
            RenderSprites(gametime);
            RenderFullScreenEffects(gametime);
        }
        // Render all sprites to coordinates on the screen
        private void RenderSprites(GameTime gametime)
        {
            // Clear the screen
            graphics.GraphicsDevice.Clear(new Color(Pixels.BackgroundColor));

            Sprites.Begin();

            // Draw pixels
            for (int y = 0; y < gridheight; ++y)
                for (int x = 0; x < gridwidth; ++x)
                {
                    // Centre of square (x, y); in the 25-pixel example square (1, 0) is centred at
                    // (37.5, 12.5), which the int casts truncate to (37, 12).
                    Vector2 pos = GridOffset + PixelOffset * new Vector2(x, y);
                    Rectangle thisPixel = new Rectangle((int)pos.X, (int)pos.Y, (int)PixelSize.X, (int)PixelSize.Y);

                    int thisPixelValue = Pixels.PixelGrid[x, y];
                    // The grid value indexes the palette directly, so each grid entry must be a
                    // valid palette index.
                    Vector3 thisPaletteColor = Pixels.Palette[thisPixelValue];

                    Color thisColor = new Color(thisPaletteColor);
                    Sprites.Draw(SpriteTexture, thisPixel, null, thisColor, 0.0f, SpriteCenter, SpriteEffects.None, 0.0f);
                }

            Sprites.End();
        }

        // Apply fullscreen effects
        private void RenderFullScreenEffects(GameTime gametime)
        {
            // The depth-stencil buffer is detached for the full-screen passes and restored at the
            // end, so later drawing gets it back.
            DepthStencilBuffer old = graphics.GraphicsDevice.DepthStencilBuffer;
            graphics.GraphicsDevice.DepthStencilBuffer = null;

            // Copy the contents of the back buffer
            graphics.GraphicsDevice.ResolveBackBuffer(BackBuffer);

            // Apply first blur pass
            GaussianBlur.Parameters["SampleOffsets"].SetValue(sampleOffsetsHoriz);
            // Horizontal pass: the copied frame goes into RenderTarget1.
            DrawFullScreenQuadEffect(BackBuffer, RenderTarget1, GaussianBlur);

            // Apply second blur pass
            GaussianBlur.Parameters["SampleOffsets"].SetValue(sampleOffsetsVert);
            // Vertical pass: a null target draws onto the back buffer, so the blurred image
            // replaces the frame RenderSprites drew.
            DrawFullScreenQuadEffect(RenderTarget1.GetTexture(), null, GaussianBlur);

            graphics.GraphicsDevice.DepthStencilBuffer = old;
        }
        // Renders a full-screen fx effect
        void DrawFullScreenQuadEffect(Texture2D texture, RenderTarget2D target, Effect effect)
        {
            graphics.GraphicsDevice.SetRenderTarget(0, target);

            // No blending, so the quad overwrites the target instead of mixing with it; the effect
            // pass begun next supplies the shader for the quad.
            Sprites.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();

            Sprites.Draw(texture, FullscreenRect, Color.White);

            effect.CurrentTechnique.Passes[0].End();
            effect.End();
            Sprites.End();

            // Only an off-screen target is resolved, so the next pass can read it through
            // GetTexture.
            if (target != null)
            {
                graphics.GraphicsDevice.ResolveRenderTarget(0);
            }
        }

        // Blur params
        private float BlurAmount = 3.0f;
        /// <summary>
        /// Builds a symmetric kernel sized by the effect's SampleWeights array: index 0 is the
        /// centre tap, and each later pair shares one weight at mirrored offsets. For 15 samples
        /// the pairs sit at ±1.5, ±3.5 … ±13.5 texels. With an even count the last entry keeps
        /// weight 0 and offset 0.
        /// </summary>
        void ComputeBlurParameters()
        {
            int SampleCount = GaussianBlur.Parameters["SampleWeights"].Elements.Count;
            float[] weights = new float[SampleCount];

            sampleOffsetsHoriz = new Vector2[SampleCount];
            sampleOffsetsVert = new Vector2[SampleCount];

            weights[0] = ComputeGaussian(0);
            sampleOffsetsHoriz[0] = new Vector2(0, 0);
            sampleOffsetsVert[0] = new Vector2(0, 0);

            float totalWeights = weights[0];

            for (int i = 0; i < (SampleCount - 1) / 2; i++)
            {
                float thisWeight = ComputeGaussian(i + 1);

                weights[i * 2 + 1] = thisWeight;
                weights[i * 2 + 2] = thisWeight;

                totalWeights += thisWeight * 2;

                // Offsets are in texture coordinates, texels divided by the target size, e.g. 1.5
                // / 800 horizontally on an 800-wide target.
                float thisOffset = i * 2 + 1.5f;

                sampleOffsetsHoriz[i * 2 + 1].X = thisOffset / RenderTarget1.Width;
                sampleOffsetsHoriz[i * 2 + 1].Y = 0;

                sampleOffsetsVert[i * 2 + 1].X = 0;
                sampleOffsetsVert[i * 2 + 1].Y = thisOffset / RenderTarget1.Height;

                sampleOffsetsHoriz[i * 2 + 2] = -sampleOffsetsHoriz[i * 2 + 1];
                sampleOffsetsVert[i * 2 + 2] = -sampleOffsetsVert[i * 2 + 1];
            }

            // Dividing by the total makes the weights sum to 1, so the blur keeps overall
            // brightness.
            for (int i = 0; i < weights.Length; i++)
            {
                weights[i] /= totalWeights;
            }

            GaussianBlur.Parameters["SampleWeights"].SetValue(weights);
            // Only an initial value; RenderFullScreenEffects sets the offset array again before
            // each pass.
            GaussianBlur.Parameters["SampleOffsets"].SetValue(sampleOffsetsHoriz);
        }
        /// <summary>
        /// Gaussian of n with BlurAmount as its width; the constant factor cancels in the
        /// normalization in ComputeBlurParameters, so only the curve's shape matters. With
        /// BlurAmount 3, n = 0 gives about 0.230 and n = 1 about 0.218.
        /// </summary>
        float ComputeGaussian(float n)
        {
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * BlurAmount)) * Math.Exp(-(n * n) / (2 * BlurAmount * BlurAmount)));
        }

        // Can load params?
        public bool Load(string[] paramNames, string[] paramValues)
        {
            // No
            return false;
        }

        // Screen setup
        Vector2 ViewportSize, PixelOffset, GridOffset, PixelSize, SpriteCenter;
        /// <summary>
        /// Read from PixelGrid in Initialize; RenderSprites walks the grid with these bounds.
        /// </summary>
        int gridwidth, gridheight;
        Effect GaussianBlur;
        /// <summary>
        /// Resolved copy of the drawn frame, the input of the first blur pass.
        /// </summary>
        Texture2D BackBuffer;
        RenderTarget2D RenderTarget1, RenderTarget2;
        Vector2[] sampleOffsetsHoriz, sampleOffsetsVert;
        /// <summary>
        /// Covers the whole render target; the destination of each full-screen pass.
        /// </summary>
        Rectangle FullscreenRect;

    }
}
