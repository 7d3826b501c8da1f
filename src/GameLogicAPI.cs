/*
 * Contract for games the harness loads by class name: size request, setup on the shared PixelAPI,
 * reset, per-frame update, and an IsActive end signal.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace BeautifulPixels
{
    interface GameLogicAPI
    {

        void GetSizeRequirements(out int X, out int Y, out int PaletteSize);
        void Initialize(PixelAPI PixelMaster, ContentManager content);
        bool IsActive();
        void Reset();
        void Update(GameTime Time);
        bool Load(string[] paramNames, string[] paramValues);
    }


}
