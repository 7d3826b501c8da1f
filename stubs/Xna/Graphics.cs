// Stands in for the XNA Framework 3.x graphics classes; it draws nothing and runs no effect.
// GraphicsDevice.Clear and every SpriteBatch.Draw and DrawString are recorded, one line a call,
// for Game.Run to print; resolves and render targets only hold what they are given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat { Color }
    public enum ResourceUsage { ResolveTarget }
    public enum ResourceManagementMode { Manual }
    public enum SpriteBlendMode { None, Additive }
    public enum SpriteSortMode { Deferred }
    public enum SaveStateMode { None }
    public enum SpriteEffects { None }

    public struct Viewport
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; internal set; }
        public int BackBufferHeight { get; internal set; }
        public SurfaceFormat BackBufferFormat { get; internal set; }
    }

    public class DepthStencilBuffer
    {
    }

    public class GraphicsDevice
    {
        internal List<string> Frame = new List<string>();
        Texture2D resolvedBackBuffer;
        RenderTarget2D[] renderTargets = new RenderTarget2D[4];
        int resolvedRenderTarget;

        public GraphicsDevice()
        {
            Viewport = new Viewport { Width = 800, Height = 600 };
            PresentationParameters = new PresentationParameters { BackBufferWidth = 800, BackBufferHeight = 600, BackBufferFormat = SurfaceFormat.Color };
            DepthStencilBuffer = new DepthStencilBuffer();
        }

        public Viewport Viewport { get; private set; }
        public PresentationParameters PresentationParameters { get; private set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        public void Clear(Color color)
        {
            Frame.Add("Clear " + color);
        }

        /// <summary>
        /// Keeps the texture but copies no pixels into it, so GetData on it fills nothing; in XNA
        /// the resolve copies the back buffer's contents.
        /// </summary>
        public void ResolveBackBuffer(Texture2D resolveTarget)
        {
            resolvedBackBuffer = resolveTarget;
        }

        /// <summary>
        /// Only stores the target: later Clear and SpriteBatch calls still record into the one
        /// Frame list among the back buffer's calls, whereas XNA sends drawing to the set target.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            renderTargets[renderTargetIndex] = renderTarget;
        }

        public void ResolveRenderTarget(int renderTargetIndex)
        {
            resolvedRenderTarget = renderTargetIndex;
        }
    }

    public class Texture2D : IDisposable
    {
        internal string Label;
        Color[] pixels;

        internal Texture2D(string label, int width, int height, Color[] pixels_)
        {
            Label = label;
            Width = width;
            Height = height;
            pixels = pixels_;
        }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, ResourceUsage usage, SurfaceFormat format, ResourceManagementMode resourceManagementMode)
            : this("(back buffer)", width, height, null)
        {
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Pixels row by row, index x + y * Width; a texture not loaded from content holds none.
        /// </summary>
        public void GetData(Color[] data)
        {
            if (pixels != null)
                Array.Copy(pixels, data, Math.Min(pixels.Length, data.Length));
        }

        public void Dispose()
        {
        }
    }

    public class RenderTarget2D : IDisposable
    {
        Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            texture = new Texture2D("(render target)", width, height, null);
        }

        public int Width { get { return texture.Width; } }
        public int Height { get { return texture.Height; } }

        public Texture2D GetTexture()
        {
            return texture;
        }

        public void Dispose()
        {
        }
    }

    public class SpriteFont
    {
        float size;

        internal SpriteFont(float size_)
        {
            size = size_;
        }

        /// <summary>
        /// Each character takes a cell of Size by Size pixels.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            // XNA instead sums each glyph's own width and spacing.
            return new Vector2(text.Length * size, size);
        }
    }

    public class SpriteBatch : IDisposable
    {
        GraphicsDevice device;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        /// <summary>
        /// Begin and End do nothing and are not required: Draw records even outside a Begin/End
        /// pair, where XNA's SpriteBatch throws an InvalidOperationException.
        /// </summary>
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }
        public void Dispose() { }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Record(texture, "pos=" + Text(position), null, color, 0, Vector2.Zero, 1);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Record(texture, "dest=" + Text(destinationRectangle), null, color, 0, Vector2.Zero, 1);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            Record(texture, "pos=" + Text(position), sourceRectangle, color, 0, Vector2.Zero, 1);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Record(texture, "dest=" + Text(destinationRectangle), sourceRectangle, color, 0, Vector2.Zero, 1);
        }

        /// <summary>
        /// Drops the effects and layer depth, which XNA applies; the recorded line shows neither.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            Record(texture, "dest=" + Text(destinationRectangle), sourceRectangle, color, rotation, origin, 1);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Record(texture, "pos=" + Text(position), sourceRectangle, color, rotation, origin, scale);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            device.Frame.Add("DrawString \"" + text + "\" pos=" + Text(position) + " color=" + color);
        }

        /// <summary>
        /// One line a call: the texture, where it goes, the source rectangle if any, the colour, and
        /// the rotation, origin and scale where they are not the plain ones.
        /// </summary>
        void Record(Texture2D texture, string place, Rectangle? source, Color color, float rotation, Vector2 origin, float scale)
        {
            string line = "Draw " + texture.Label + " " + place;
            if (source.HasValue)
                line += " src=" + Text(source.Value);
            line += " color=" + color;
            if (rotation != 0)
                line += " rotation=" + Text(rotation);
            if (origin.X != 0 || origin.Y != 0)
                line += " origin=" + Text(origin);
            if (scale != 1)
                line += " scale=" + Text(scale);
            device.Frame.Add(line);
        }

        static string Text(float value) { return value.ToString(CultureInfo.InvariantCulture); }
        static string Text(Vector2 value) { return Text(value.X) + "," + Text(value.Y); }
        static string Text(Rectangle value) { return value.X + "," + value.Y + "," + value.Width + "," + value.Height; }
    }

    /// <summary>
    /// Parameters come from the uniform declarations of the effect's source, such as
    /// "float SampleWeights[15];"; an array gives one element a slot.
    /// </summary>
    public class Effect
    {
        /// <summary>
        /// Parameters and passes come from the source text by pattern, not from a compiled effect.
        /// A declaration that does not start its line, or is led by another word such as static,
        /// makes no parameter. Every pass in the source goes to CurrentTechnique, whereas XNA's
        /// current technique starts as the first technique alone.
        /// </summary>
        internal Effect(string source)
        {
            Parameters = new Dictionary<string, EffectParameter>();
            foreach (Match declaration in Regex.Matches(source, @"^(?:uniform\s+)?(?:float|int|bool)\w*\s+(\w+)\s*(?:\[\s*(\d+)\s*\])?\s*;", RegexOptions.Multiline))
                Parameters[declaration.Groups[1].Value] = new EffectParameter(declaration.Groups[2].Success ? int.Parse(declaration.Groups[2].Value) : 0);
            CurrentTechnique = new EffectTechnique(Regex.Matches(source, @"\bpass\s+\w+").Count);
        }

        public Dictionary<string, EffectParameter> Parameters { get; private set; }
        public EffectTechnique CurrentTechnique { get; private set; }

        public void Begin() { }
        public void End() { }
    }

    public class EffectParameter
    {
        object value;

        internal EffectParameter(int elementCount)
        {
            Elements = new List<EffectParameter>();
            for (int i = 0; i < elementCount; i++)
                Elements.Add(new EffectParameter(0));
        }

        public List<EffectParameter> Elements { get; private set; }

        public void SetValue(float[] value_) { value = value_; }
        public void SetValue(Vector2[] value_) { value = value_; }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(int passCount)
        {
            Passes = new List<EffectPass>();
            for (int i = 0; i < passCount; i++)
                Passes.Add(new EffectPass());
        }

        public List<EffectPass> Passes { get; private set; }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }
}
