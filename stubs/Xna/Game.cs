// Stands in for the XNA Framework 3.x Game loop; it draws nothing. Run makes one frame per line
// of standard input (the line is the input held during the frame), then prints the calls that
// the last frame drew.
using System;
using System.ComponentModel.Design;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        /// <summary>
        /// Keeps only the total game time and drops the real and elapsed times given, unlike XNA's
        /// GameTime, which holds all four.
        /// </summary>
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            GraphicsDevice = new GraphicsDevice();
            game.graphicsDevice = GraphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
    }

    public class Game : IDisposable
    {
        internal GraphicsDevice graphicsDevice;
        bool exiting;

        public IServiceProvider Services { get; } = new ServiceContainer();

        public void Run()
        {
            Initialize();
            TimeSpan step = TimeSpan.FromSeconds(1.0 / 60.0);
            string line;
            for (int frame = 0; !exiting && (line = Console.In.ReadLine()) != null; frame++)
            {
                InputScript.Hold(line);
                TimeSpan total = TimeSpan.FromSeconds(frame / 60.0);
                GameTime time = new GameTime(total, step, total, step);
                Update(time);
                graphicsDevice.Frame.Clear();
                Draw(time);
            }
            UnloadGraphicsContent(true);
            foreach (string call in graphicsDevice.Frame)
                Console.Out.WriteLine(call);
        }

        public void Exit()
        {
            exiting = true;
        }

        /// <summary>
        /// Does nothing, unlike XNA's Game.Dispose, which releases the game's components and
        /// graphics resources.
        /// </summary>
        public void Dispose()
        {
        }

        protected virtual void Initialize()
        {
            LoadGraphicsContent(true);
        }

        protected virtual void LoadGraphicsContent(bool loadAllContent) { }
        protected virtual void UnloadGraphicsContent(bool unloadAllContent) { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }
    }
}
