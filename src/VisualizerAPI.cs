/*
 * Contract for visualizers the harness loads by class name: they render the shared PixelAPI grid
 * each frame and load or unload graphics content around device resets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace BeautifulPixels
{
    interface VisualizerAPI
    {
        void Initialize(GraphicsDeviceManager graphics, ContentManager content, PixelAPI Pixels);
        void LoadGraphicsContent(bool loadAllContent);
        void UnloadGraphicsContent(bool unloadAllContent);
        void Render(GameTime Time);
        bool Load(string[] paramNames, string[] paramValues);
    }
}
