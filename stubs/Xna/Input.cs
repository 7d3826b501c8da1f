// Stands in for the XNA Framework 3.x input classes; it draws nothing. The input held during a
// frame comes from one line of tokens (InputScript.Hold): keyboard keys by their Keys name, and
// Pad.A Pad.B Pad.X Pad.Y Pad.Start Pad.Back Pad.Left Pad.Right Pad.Up Pad.Down Pad.Stick=x,y for
// pad One, the only pad connected.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Xna.Framework.Input
{
    public static class InputScript
    {
        internal static HashSet<Keys> HeldKeys = new HashSet<Keys>();
        internal static HashSet<string> PadButtons = new HashSet<string>();
        internal static Vector2 Stick;

        static readonly string[] PadNames = { "A", "B", "X", "Y", "Start", "Back", "Left", "Right", "Up", "Down" };

        /// <summary>
        /// Sets the input held from now on to the tokens of one line; an unknown token is named on
        /// standard error and left out.
        /// </summary>
        public static void Hold(string line)
        {
            HeldKeys.Clear();
            PadButtons.Clear();
            Stick = Vector2.Zero;
            foreach (string token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                Keys key;
                string[] stick = token.StartsWith("Pad.Stick=") ? token.Substring(10).Split(',') : null;
                float x, y;
                if (stick != null && stick.Length == 2
                    && float.TryParse(stick[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    && float.TryParse(stick[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    Stick = new Vector2(Math.Clamp(x, -1f, 1f), Math.Clamp(y, -1f, 1f));
                else if (token.StartsWith("Pad.") && Array.IndexOf(PadNames, token.Substring(4)) >= 0)
                    PadButtons.Add(token.Substring(4));
                else if (Array.IndexOf(Enum.GetNames(typeof(Keys)), token) >= 0 && Enum.TryParse(token, out key))
                    HeldKeys.Add(key);
                else
                    Console.Error.WriteLine("Unknown input token: " + token);
            }
        }
    }

    /// <summary>
    /// These values count from 0, unlike XNA's Keys, where A is 65, so a key cast to or from int
    /// differs.
    /// </summary>
    public enum Keys { A, B, X, Y, Left, Right, Up, Down, Space, Escape }

    public enum ButtonState { Released, Pressed }

    public static class Keyboard
    {
        public static KeyboardState GetState() { return new KeyboardState(new HashSet<Keys>(InputScript.HeldKeys)); }
    }

    public struct KeyboardState
    {
        HashSet<Keys> held;

        internal KeyboardState(HashSet<Keys> held_) { held = held_; }

        public bool IsKeyDown(Keys key) { return held != null && held.Contains(key); }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            if (playerIndex != PlayerIndex.One)
                return new GamePadState();
            // The stick is only clamped to -1..1 with no dead zone; XNA's GetState(PlayerIndex)
            // applies its default independent-axes dead zone, which reports small deflections as
            // 0.
            return new GamePadState(new HashSet<string>(InputScript.PadButtons), InputScript.Stick);
        }
    }

    public struct GamePadState
    {
        HashSet<string> held;
        Vector2 stick;

        internal GamePadState(HashSet<string> held_, Vector2 stick_) { held = held_; stick = stick_; }

        public bool IsConnected { get { return held != null; } }
        public GamePadButtons Buttons { get { return new GamePadButtons(held); } }
        public GamePadDPad DPad { get { return new GamePadDPad(held); } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(stick); } }

        internal static ButtonState Of(HashSet<string> held, string name)
        {
            return held != null && held.Contains(name) ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    public struct GamePadButtons
    {
        HashSet<string> held;

        internal GamePadButtons(HashSet<string> held_) { held = held_; }

        public ButtonState A { get { return GamePadState.Of(held, "A"); } }
        public ButtonState B { get { return GamePadState.Of(held, "B"); } }
        public ButtonState X { get { return GamePadState.Of(held, "X"); } }
        public ButtonState Y { get { return GamePadState.Of(held, "Y"); } }
        public ButtonState Start { get { return GamePadState.Of(held, "Start"); } }
        public ButtonState Back { get { return GamePadState.Of(held, "Back"); } }
    }

    public struct GamePadDPad
    {
        HashSet<string> held;

        internal GamePadDPad(HashSet<string> held_) { held = held_; }

        public ButtonState Left { get { return GamePadState.Of(held, "Left"); } }
        public ButtonState Right { get { return GamePadState.Of(held, "Right"); } }
        public ButtonState Up { get { return GamePadState.Of(held, "Up"); } }
        public ButtonState Down { get { return GamePadState.Of(held, "Down"); } }
    }

    public struct GamePadThumbSticks
    {
        Vector2 left;

        internal GamePadThumbSticks(Vector2 left_) { left = left_; }

        public Vector2 Left { get { return left; } }
    }
}
