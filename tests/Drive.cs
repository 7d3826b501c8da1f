using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace BeautifulPixels.Tests
{
    /// <summary>
    /// Drives one game as the harness does: Load, a grid of the size it asks for, Initialize,
    /// Reset, then Update once a frame with the held input of that frame.
    /// </summary>
    class Drive
    {
        public GameLogicAPI Game;
        public PixelAPI Pixels;
        public double Seconds;

        public Drive(GameLogicAPI game, double seconds = 0, params string[] paramsByName)
        {
            Game = game;
            Seconds = seconds;
            string[] names = new string[paramsByName.Length / 2], values = new string[paramsByName.Length / 2];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = paramsByName[i * 2];
                values[i] = paramsByName[i * 2 + 1];
            }
            game.Load(names, values);
            int x, y, paletteSize;
            game.GetSizeRequirements(out x, out y, out paletteSize);
            Pixels = new PixelAPI(x, y, paletteSize);
            game.Initialize(Pixels, new ContentManager(null));
            game.Reset();
        }

        public int this[int x, int y] { get { return Pixels.PixelGrid[x, y]; } }

        /// <summary>
        /// One frame a token line; a press is followed by a frame with nothing held.
        /// </summary>
        public Drive Frames(string tokens, int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                InputScript.Hold(tokens);
                TimeSpan total = TimeSpan.FromSeconds(Seconds);
                Game.Update(new GameTime(total, TimeSpan.Zero, total, TimeSpan.Zero));
                Seconds += 1.0 / 60.0;
            }
            return this;
        }

        public Drive Presses(params string[] tokens)
        {
            foreach (string token in tokens)
                Frames(token).Frames("");
            return this;
        }

        public static string[] Times(string token, int count)
        {
            string[] tokens = new string[count];
            Array.Fill(tokens, token);
            return tokens;
        }
    }
}
