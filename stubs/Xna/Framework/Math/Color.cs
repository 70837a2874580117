// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.Color.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// 32-bit colour packed as in XNA 3.1: PackedValue = A << 24 | R << 16 | G << 8 | B
    /// (bytes B, G, R, A in little-endian memory).
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        private uint packedValue;

        public Color(byte r, byte g, byte b)
        {
            packedValue = Pack(r, g, b, 255);
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            packedValue = Pack(r, g, b, a);
        }

        private static uint Pack(byte r, byte g, byte b, byte a)
        {
            return ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;
        }

        public uint PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public byte A
        {
            get { return (byte)(packedValue >> 24); }
            set { packedValue = (packedValue & 0x00FFFFFFu) | ((uint)value << 24); }
        }

        public byte R
        {
            get { return (byte)(packedValue >> 16); }
            set { packedValue = (packedValue & 0xFF00FFFFu) | ((uint)value << 16); }
        }

        public byte G
        {
            get { return (byte)(packedValue >> 8); }
            set { packedValue = (packedValue & 0xFFFF00FFu) | ((uint)value << 8); }
        }

        public byte B
        {
            get { return (byte)packedValue; }
            set { packedValue = (packedValue & 0xFFFFFF00u) | value; }
        }

        /// <summary>
        /// Only these ten named colours are properties here; XNA 3.1 defines many more, including
        /// TransparentBlack and TransparentWhite, which this stub knows only in NameOf.
        /// </summary>
        public static Color Aquamarine { get { return new Color(127, 255, 212, 255); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237, 255); } }
        public static Color DarkGray { get { return new Color(169, 169, 169, 255); } }
        public static Color DarkSlateGray { get { return new Color(47, 79, 79, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128, 255); } }
        public static Color Green { get { return new Color(0, 128, 0, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }

        // XNA 3.1 names by packed value: the colours above plus the two transparent ones.
        private static readonly uint[] s_NamedValues =
        {
            Pack(127, 255, 212, 255), Pack(0, 0, 0, 255), Pack(100, 149, 237, 255), Pack(169, 169, 169, 255),
            Pack(47, 79, 79, 255), Pack(128, 128, 128, 255), Pack(0, 128, 0, 255), Pack(255, 0, 0, 255),
            Pack(255, 255, 255, 255), Pack(255, 255, 0, 255), Pack(0, 0, 0, 0), Pack(255, 255, 255, 0),
        };
        private static readonly string[] s_Names =
        {
            "Aquamarine", "Black", "CornflowerBlue", "DarkGray",
            "DarkSlateGray", "Gray", "Green", "Red",
            "White", "Yellow", "TransparentBlack", "TransparentWhite",
        };

        /// <summary>The XNA 3.1 name of a named colour with exactly this value, or null.</summary>
        internal static string NameOf(Color c)
        {
            int index = Array.IndexOf(s_NamedValues, c.packedValue);
            return index < 0 ? null : s_Names[index];
        }

        public bool Equals(Color other)
        {
            return packedValue == other.packedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return packedValue.GetHashCode();
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.packedValue == b.packedValue;
        }

        public static bool operator !=(Color a, Color b)
        {
            return a.packedValue != b.packedValue;
        }

        public override string ToString()
        {
            return string.Format("{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
        }
    }
}
