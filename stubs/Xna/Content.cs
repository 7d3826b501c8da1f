// Stands in for the XNA Framework 3.x ContentManager; it draws nothing. Assets are read from the
// program's folder: Texture2D from asset.png, SpriteFont from asset.spritefont (XNA's font
// description XML) and Effect from asset.fx (the effect's source).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using StbImageSharp;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        /// <summary>
        /// The service provider is ignored, so null is accepted, unlike XNA, which throws
        /// ArgumentNullException.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider)
        {
        }

        /// <summary>
        /// Each call builds a new asset, unlike XNA, which keeps one instance per asset name until
        /// Unload.
        /// </summary>
        public T Load<T>(string assetName)
        {
            string path = Path.Combine(AppContext.BaseDirectory, assetName.Replace('\\', Path.DirectorySeparatorChar));
            object asset;
            if (typeof(T) == typeof(Texture2D))
            {
                ImageResult image;
                using (FileStream stream = File.OpenRead(path + ".png"))
                    image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
                Color[] pixels = new Color[image.Width * image.Height];
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = new Color(image.Data[i * 4], image.Data[i * 4 + 1], image.Data[i * 4 + 2], image.Data[i * 4 + 3]);
                asset = new Texture2D(assetName, image.Width, image.Height, pixels);
            }
            else if (typeof(T) == typeof(SpriteFont))
            {
                XDocument description = XDocument.Load(path + ".spritefont");
                asset = new SpriteFont(float.Parse(description.Descendants("Size").First().Value, CultureInfo.InvariantCulture));
            }
            else if (typeof(T) == typeof(Effect))
                asset = new Effect(File.ReadAllText(path + ".fx"));
            else
                throw new NotSupportedException("No loader for " + typeof(T).Name);
            return (T)asset;
        }
    }
}
