// Stands in for the XNA Framework 3.x Color; it draws nothing. XNA 3's layout: PackedValue is
// 0xAARRGGBB, and the Vector constructors clamp to 0..1 and round to bytes.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        uint packedValue;

        /// <summary>
        /// Neither checks nor clamps, so a value outside 0 to 255 spills into the neighbouring
        /// channel; XNA's public constructors take bytes.
        /// </summary>
        internal Color(int r, int g, int b, int a)
        {
            packedValue = (uint)((a << 24) | (r << 16) | (g << 8) | b);
        }

        public Color(Vector3 vector) : this(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), 255) { }

        public Color(Vector4 vector) : this(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), ToByte(vector.W)) { }

        static int ToByte(float value)
        {
            return (int)(Math.Clamp(value, 0f, 1f) * 255f + 0.5f);
        }

        public uint PackedValue { get { return packedValue; } set { packedValue = value; } }
        public byte A { get { return (byte)(packedValue >> 24); } }
        public byte R { get { return (byte)(packedValue >> 16); } }
        public byte G { get { return (byte)(packedValue >> 8); } }
        public byte B { get { return (byte)packedValue; } }

        public Vector3 ToVector3() { return new Vector3(R / 255f, G / 255f, B / 255f); }

        public static bool operator ==(Color a, Color b) { return a.packedValue == b.packedValue; }
        public static bool operator !=(Color a, Color b) { return a.packedValue != b.packedValue; }
        public override bool Equals(object obj) { return obj is Color && (Color)obj == this; }
        public override int GetHashCode() { return (int)packedValue; }
        /// <summary>
        /// Gives bare numbers such as 255,0,0,255, which the tests compare against, where XNA's
        /// Color.ToString gives {R:255 G:0 B:0 A:255}.
        /// </summary>
        public override string ToString() { return R + "," + G + "," + B + "," + A; }

        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color Blue { get { return new Color(0, 0, 255, 255); } }
        public static Color DarkGoldenrod { get { return new Color(184, 134, 11, 255); } }
        public static Color DarkRed { get { return new Color(139, 0, 0, 255); } }
        public static Color DimGray { get { return new Color(105, 105, 105, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128, 255); } }
        public static Color LightYellow { get { return new Color(255, 255, 224, 255); } }
        public static Color Lime { get { return new Color(0, 255, 0, 255); } }
        public static Color Magenta { get { return new Color(255, 0, 255, 255); } }
        public static Color Purple { get { return new Color(128, 0, 128, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color Silver { get { return new Color(192, 192, 192, 255); } }
        public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }
    }
}
