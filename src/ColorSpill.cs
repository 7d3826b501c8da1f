/*
 * Draws the pixel grid as glowing sprites and lays each new frame over a blurred, shifted, rotated
 * and dimmed copy of the previous frame, so shapes leave fading trails. Each Render first resolves
 * the back buffer, which still holds the last finished frame, and blurs it in two passes through
 * two render targets. It then clears the screen and draws the grid, resolves that fresh image, and
 * adds both layers together. Initialize must run before LoadGraphicsContent, which builds the blur
 * offsets from the render target size. Values from Load set the blur spread, drift distance, noise
 * timing and rotation range.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace BeautifulPixels
{
    class ColorSpill : VisualizerAPI
    {
        GraphicsDeviceManager graphics;
        ContentManager content;

        SpriteBatch Sprites;
        Texture2D SpriteTexture;
      
        PixelAPI Pixels;
        Vector2 ViewportSize;
        /// <summary>
        /// PixelOffset is the step between neighbouring cells and GridOffset the screen position of
        /// cell (0,0). SpriteCenter is half the texture size and serves as the draw origin.
        /// </summary>
        Vector2 PixelOffset, GridOffset, PixelSize, SpriteCenter;

        Vector2 rotationOrigin;

        private int gridwidth, gridheight;

        Effect GaussianBlur;
        Texture2D newBackBuffer;
        Texture2D oldBackBuffer;
        Texture2D blurredBackBuffer;
        RenderTarget2D RenderTarget1;
        RenderTarget2D RenderTarget2;

        /// <summary>
        /// blurAmount is the Gaussian spread. The two survival factors become the tints multiplied
        /// into the old and new frames when they are combined, so 0.96 keeps 96% of the trail's
        /// brightness each frame.
        /// </summary>
        float blurAmount = 1f;
        float oldFrameSurvival = 0.96f;
        float newFrameSurvival = .5f;

        Vector2[] sampleOffsetsHoriz;
        Vector2[] sampleOffsetsVert;
        Rectangle FullscreenRect;

        float blurSpeed = 1;
        float wavelength = 1;
        float rotationAmount;
        float colorShiftAmount = 1;
        /// <summary>
        /// GetNoise blends from previousRand to nextRand, and waveStartTime marks when the current
        /// blend began.
        /// </summary>
        float previousRand, nextRand = 1, waveStartTime;
        Random rand;

        Vector2 frameOffset;
        Color OldFrameColor;
        Color NewFrameColor;

        public void Initialize(GraphicsDeviceManager graphics_, ContentManager content_, PixelAPI Pixels_)
        { 
            graphics = graphics_;
            content = content_;
            Pixels = Pixels_;

            ViewportSize.X = graphics.GraphicsDevice.Viewport.Width;
            ViewportSize.Y = graphics.GraphicsDevice.Viewport.Height;

            gridwidth = Pixels.PixelGrid.GetLength(0);
            gridheight = Pixels.PixelGrid.GetLength(1);

            // Cells are square and as large as both axes allow, e.g. an 800x600 viewport with a
            // 40x24 grid gives min(20, 25) = 20.
            int pixelsize = (int)(Math.Min(Math.Floor(ViewportSize.X / gridwidth), Math.Floor(ViewportSize.Y / gridheight)));
            // pixelgap evaluates to 0 here, so PixelOffset equals PixelSize and cells touch.
            int pixelgap = (int)(pixelsize * 0.0f);

            PixelSize = new Vector2(pixelsize - pixelgap, pixelsize - pixelgap);
            // The half-cell term plus half the leftover space centres the grid. Continuing the
            // example: X = 10 + (800-800)/2 = 10 and Y = 10 + (600-480)/2 = 70.
            GridOffset = PixelSize * 0.5f + new Vector2(ViewportSize.X - gridwidth * pixelsize + pixelgap, ViewportSize.Y - gridheight * pixelsize + pixelgap) / 2f;

            PixelOffset = new Vector2(pixelgap, pixelgap) + PixelSize;
            
            frameOffset = new Vector2(1f, 0);
            // Every channel, alpha included, is set to the survival factor, so drawing with this
            // tint scales the whole texture by it.
            OldFrameColor = new Color(new Vector4(oldFrameSurvival, oldFrameSurvival, oldFrameSurvival, oldFrameSurvival));
            NewFrameColor = new Color(new Vector4(newFrameSurvival, newFrameSurvival, newFrameSurvival, newFrameSurvival));
            // The fixed seed 0 makes the noise sequence repeat the same way on every run.
            rand = new Random(0);
            previousRand = (float)rand.NextDouble();
            nextRand = (float)rand.NextDouble();
            rotationOrigin = Vector2.Zero;
            
        }

        public void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                Sprites = new SpriteBatch(graphics.GraphicsDevice);
                SpriteTexture = content.Load<Texture2D>("Visualizer\\Textures\\GlowBevelBox"); 
                GaussianBlur = content.Load<Effect>("Visualizer\\Effects\\GaussianBlur");                
            }

            // When loadAllContent is false, this reuses the texture from an earlier call, so the
            // first call must pass true.
            SpriteCenter.X = SpriteTexture.Width / 2f;
            SpriteCenter.Y = SpriteTexture.Height / 2f;

            PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;
            // These surfaces match the back buffer's size and format so resolves and full-screen
            // draws line up. They are Manual-managed and recreated on every call.
            newBackBuffer = new Texture2D(graphics.GraphicsDevice, width, height, 1, ResourceUsage.ResolveTarget, format, ResourceManagementMode.Manual);
            oldBackBuffer = new Texture2D(graphics.GraphicsDevice, width, height, 1, ResourceUsage.ResolveTarget, format, ResourceManagementMode.Manual);
            RenderTarget1 = new RenderTarget2D(graphics.GraphicsDevice, width, height, 1, format);
            RenderTarget2 = new RenderTarget2D(graphics.GraphicsDevice, width, height, 1, format);
            FullscreenRect = new Rectangle(0, 0, RenderTarget1.Width, RenderTarget1.Height);
            // This needs RenderTarget1's size for texel offsets, so it must follow target
            // creation. It is also the only place blurAmount becomes weights, so a Blur value from
            // Load takes effect at the next call here.
            ComputeBlurParameters();
            
        }

        public void UnloadGraphicsContent(bool unloadAllContent)
        {
            if (unloadAllContent)
                Sprites.Dispose();
            // These are disposed whatever the flag, because LoadGraphicsContent recreates them on
            // each call.
            newBackBuffer.Dispose();
            oldBackBuffer.Dispose();
            RenderTarget1.Dispose();
            RenderTarget2.Dispose();
        }

        public void Render(GameTime gametime)
        {
            // Order matters: the blur must capture the back buffer before RenderSprites clears it,
            // and BlendBuffers then captures the freshly drawn sprites.
            BlurBackbuffer(gametime);
            RenderSprites(gametime);
            BlendBuffers(gametime);
        }

        private void RenderSprites(GameTime gametime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);            

            Sprites.Begin();

            for (int y = 0; y < gridheight; y++)
            {
                for (int x = 0; x < gridwidth; x++)
                {
                    // Cells holding index 0 are skipped and stay black.
                    if (Pixels.PixelGrid[x, y] != 0)
                    {
                        Vector2 offset = GridOffset + PixelOffset * new Vector2(x, y);
                        Rectangle destRect = new Rectangle((int)offset.X, (int)offset.Y, (int)PixelSize.X, (int)PixelSize.Y);
                        
                        int index = Pixels.PixelGrid[x, y];
                        Vector3 v3Color = Pixels.Palette[index];

                        Color color = new Color(v3Color);

                        // With SpriteCenter as origin, each sprite is centred on offset, which is
                        // what the half-cell term in GridOffset accounts for.
                        Sprites.Draw(SpriteTexture, destRect, null, color, 0f, SpriteCenter, SpriteEffects.None, 0);
                    }
                }
            }
            Sprites.End();
            
        }

        private void BlurBackbuffer(GameTime gametime)
        {
            // At this point the back buffer still holds the last composited frame, which becomes
            // the trail.
            graphics.GraphicsDevice.ResolveBackBuffer(oldBackBuffer);
            //blur horizontally
            GaussianBlur.Parameters["SampleOffsets"].SetValue(sampleOffsetsHoriz);
            DrawFullScreenQuadEffect(oldBackBuffer, RenderTarget1, GaussianBlur);

            //blur vertically now
            GaussianBlur.Parameters["SampleOffsets"].SetValue(sampleOffsetsVert);
            DrawFullScreenQuadEffect(RenderTarget1.GetTexture(), RenderTarget2, GaussianBlur);

            // BlendBuffers draws the render target's blurred copy and not the raw resolve, while
            // oldBackBuffer stays the texture that the next frame resolves into.
            blurredBackBuffer = RenderTarget2.GetTexture();
            // This restores the back buffer as the target so RenderSprites draws to the screen.
            graphics.GraphicsDevice.SetRenderTarget(0, null);
        }

        private void BlendBuffers(GameTime gametime)
        {
            // This captures only the grid sprites just drawn by RenderSprites.
            graphics.GraphicsDevice.ResolveBackBuffer(newBackBuffer);
            graphics.GraphicsDevice.Clear(Color.Black);

            //render blurredBackBuffer with newBackBuffer on top.  
            Sprites.Begin(SpriteBlendMode.Additive);
            //angle in radians should be based on noise 
            float noise = GetNoise((float)gametime.TotalGameTime.TotalSeconds);
            // frameOffset is a unit vector at angle 2π·noise, e.g. noise 0.25 gives (1, 0).
            frameOffset.X = (float)Math.Sin(MathHelper.TwoPi * noise);
            frameOffset.Y = (float)Math.Cos(MathHelper.TwoPi * noise);
            rotationOrigin = ViewportSize * .5f;
            // The pivot circles the viewport centre with a 100 px radius, completing a turn every
            // 4π ≈ 12.6 s.
            rotationOrigin.X += 100 * (float)Math.Sin(((float)(gametime.TotalGameTime.TotalSeconds) * .5f));
            rotationOrigin.Y += 100 * (float)Math.Cos(((float)(gametime.TotalGameTime.TotalSeconds) * .5f));

            // The old frame is placed at rotationOrigin plus the shift, using rotationOrigin as
            // origin, so it turns about that point. The angle 2·noise·r − r spans −r to r, e.g.
            // noise 0.75 and r 0.1 give 0.05 rad. Repeated each frame at 0.96 tint, the feedback
            // fades.
            Sprites.Draw(blurredBackBuffer, blurSpeed * frameOffset + rotationOrigin, null,
                         OldFrameColor, 2 * noise * rotationAmount - rotationAmount, rotationOrigin,
                         1f, SpriteEffects.None, 0);
            // The new frame is added on top at half brightness.
            Sprites.Draw(newBackBuffer, Vector2.Zero, NewFrameColor);
            Sprites.End();
            
        }
        private void DrawFullScreenQuadEffect(Texture2D texture, RenderTarget2D target, Effect effect)
        {
            graphics.GraphicsDevice.SetRenderTarget(0, target);

            // SpriteBlendMode.None makes the quad overwrite the target instead of blending with
            // it.
            Sprites.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            effect.Begin(); 
            effect.CurrentTechnique.Passes[0].Begin(); 
            Sprites.Draw(texture, FullscreenRect, Color.White);
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
            Sprites.End();

            // Resolving copies the target's contents so GetTexture returns this pass's result.
            if (target != null)
                graphics.GraphicsDevice.ResolveRenderTarget(0);
       
        }

        private float ComputeGaussian(float n)
        {
            // The leading factor cancels out, because ComputeBlurParameters divides every weight
            // by their sum.
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * blurAmount)) * Math.Exp(-(n * n) / (2 * blurAmount * blurAmount)));
        }

        private void ComputeBlurParameters()
        {
            // The array length comes from the effect, so the weights and offsets always match the
            // shader's arrays.
            int sampleCount = GaussianBlur.Parameters["SampleWeights"].Elements.Count;
            float[] sampleWeights = new float[sampleCount];
            sampleOffsetsHoriz = new Vector2[sampleCount];
            sampleOffsetsVert = new Vector2[sampleCount];

            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsetsHoriz[0] = new Vector2(0);
            sampleOffsetsVert[0] = new Vector2(0);

            float totalWeights = sampleWeights[0];
            // For example, 15 samples give 7 mirrored pairs around the centre. With an even count
            // the last entry keeps weight 0 and a zero offset.
            for (int i = 0; i < (sampleCount - 1) / 2; i++)
            {
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // Pair offsets are 1.5, 3.5, 5.5… texels. Dividing by the target size converts
                // them to texture coordinates.
                float sampleOffset = (i * 2 + 1.5f);

                float hOffset = sampleOffset / RenderTarget1.Width;
                sampleOffsetsHoriz[i * 2 + 1].X = hOffset;
                sampleOffsetsHoriz[i * 2 + 1].Y = 0;
                sampleOffsetsHoriz[i * 2 + 2] = -sampleOffsetsHoriz[i * 2 + 1];


                float vOffset = sampleOffset / RenderTarget1.Height;
                sampleOffsetsVert[i * 2 + 1].X = 0;
                sampleOffsetsVert[i * 2 + 1].Y = vOffset;    
                sampleOffsetsVert[i * 2 + 2] = -sampleOffsetsVert[i * 2 + 1];
            }
            // Normalising makes the weights sum to 1, so the blur keeps overall brightness.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                sampleWeights[i] /= totalWeights;
            }
            GaussianBlur.Parameters["SampleWeights"].SetValue(sampleWeights);
            GaussianBlur.Parameters["SampleOffsets"].SetValue(sampleOffsetsHoriz);
        }

        private float GetNoise(float fTime)
        {
            // Once the window has elapsed, the target value becomes the start and a new target is
            // drawn. waveStartTime is set to the current time, not the window's end.
            if (fTime > waveStartTime + wavelength)
            {
                previousRand = nextRand;
                nextRand = (float)rand.NextDouble();
                waveStartTime = fTime;
            }
            float fFade = (fTime - waveStartTime) / wavelength;
            // Cosine easing gives a smooth start and stop, e.g. a linear 0.25 becomes (1 −
            // 0.707)/2 ≈ 0.146, while 0.5 stays 0.5.
            fFade = (1f - (float)Math.Cos(fFade * (float)Math.PI)) * .5f;

            // The result lies between the two random values, so it stays in the 0–1 range of
            // NextDouble.
            return previousRand * (1f - fFade) + nextRand * fFade;
        }


        public bool Load(string[] paramNames, string[] paramValues)
        {
            // Null or mismatched arrays are rejected before any field changes.
            if (paramNames == null || paramValues == null || paramNames.Length != paramValues.Length)
            { 
                return false;
            }
            else
            {
                if(paramNames.Length>0)
                for (int i = 0; i < paramNames.Length; i++)
                {                    
                    // Names must match exactly and unknown names are ignored; a later duplicate
                    // overwrites an earlier one. With the invariant culture, values use '.' as the
                    // decimal point, and a non-numeric value throws after earlier entries have
                    // already been stored.
                    if (paramNames[i] == "Blur")
                    {
                        blurAmount = (float)Convert.ToDouble(paramValues[i], CultureInfo.InvariantCulture);
                    }
                    if (paramNames[i] == "Amplitude")
                    {
                        // Amplitude sets how far the old frame is shifted each frame.
                        blurSpeed = (float)Convert.ToDouble(paramValues[i], CultureInfo.InvariantCulture);
                    }
                    if (paramNames[i] == "Wavelength")
                    {
                        wavelength = (float)Convert.ToDouble(paramValues[i], CultureInfo.InvariantCulture);
                    }
                    if (paramNames[i] == "Rotation")
                    {
                        rotationAmount = (float)Convert.ToDouble(paramValues[i], CultureInfo.InvariantCulture);
                    }
                    if (paramNames[i] == "ColorShift")
                    {
                        colorShiftAmount = (float)Convert.ToDouble(paramValues[i], CultureInfo.InvariantCulture);
                    }
                }
                return true;
            }
        }


    }
}
