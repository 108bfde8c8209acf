/*
 * Holds a colour as four bytes built from integer or 0-1 float components, converts it implicitly
 * to Android's Color, and compares and hashes it by its four components.
 */
using System;

namespace Cymetra.UI
{
	/// <summary>
	/// An RGBA colour (0-255 per component); converts to the host colour.
	/// </summary>
	public struct Color : IEquatable<Color>
	{
		public byte R { get; private set; }
		public byte G { get; private set; }
		public byte B { get; private set; }
		public byte A { get; private set; }

		public static Color FromRGB(int r, int g, int b)
		{
			return FromRGBA(r, g, b, 255);
		}

		public static Color FromRGBA(int r, int g, int b, int a)
		{
			// Each cast keeps only the low 8 bits, so 256 becomes 0 and -1 becomes 255.
			return new Color { R = (byte)r, G = (byte)g, B = (byte)b, A = (byte)a };
		}

		public static Color FromRGBA(float r, float g, float b, float a)
		{
			// Scales 0-1 to 0-255 using Math.Round's round-half-to-even: 0.5 gives 127.5, which
			// rounds to 128.
			return FromRGBA((int)Math.Round(r * 255), (int)Math.Round(g * 255), (int)Math.Round(b * 255), (int)Math.Round(a * 255));
		}

		public static Color Clear { get { return FromRGBA(0, 0, 0, 0); } }
		public static Color Gray { get { return FromRGB(128, 128, 128); } }
		public static Color DarkGray { get { return FromRGB(64, 64, 64); } }

		/// <summary>
		/// The colour as "RRGGBB".
		/// </summary>
		public string ToHex()
		{
			// Alpha is left out: DarkGray gives "404040".
			return string.Format("{0:X2}{1:X2}{2:X2}", R, G, B);
		}

		public static implicit operator Android.Graphics.Color(Color c)
		{
			return Android.Graphics.Color.Argb(c.A, c.R, c.G, c.B);
		}

		public bool Equals(Color other)
		{
			return R == other.R && G == other.G && B == other.B && A == other.A;
		}

		public override bool Equals(object obj)
		{
			return obj is Color && Equals((Color)obj);
		}

		public override int GetHashCode()
		{
			// Packs the components as an ARGB integer, so equal colours give equal hashes.
			return (A << 24) | (R << 16) | (G << 8) | B;
		}

		public static bool operator ==(Color a, Color b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Color a, Color b)
		{
			return !a.Equals(b);
		}
	}
}
