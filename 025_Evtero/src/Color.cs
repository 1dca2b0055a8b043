using System;
using System.Buffers.Binary;
using System.Globalization;

namespace Evtero {
	/// <summary>
	/// A colour packed in one uint as 0xAARRGGBB, so `color.Argb = *pixel` sets it whole; the
	/// channels are views of that value.
	/// </summary>
	public struct Color : IEquatable<Color> {
		public uint Argb;

		public const float OneDiv255 = 1f / 255f;
		public const float InverseByteF = 1f / 255f;
		/// <summary>
		/// Turns a mask channel (0..255) into a factor (0..1).
		/// </summary>
		public const float ColorMaskByteToFloat = 1f / 255f;

		public static readonly Color White = new Color(255, 255, 255, 255);
		public static readonly Color Black = new Color(0, 0, 0, 255);
		public static readonly Color Red = new Color(255, 0, 0, 255);
		public static readonly Color Yellow = new Color(255, 255, 0, 255);
		public static readonly Color Transparent = new Color(0, 0, 0, 0);

		public static readonly Func<Color, Color, float, Color> LinearInterpolationDelegate = LinearInterpolation;

		public Color(uint argb) {
			Argb = argb;
		}

		public Color(byte r, byte g, byte b, byte a) {
			Argb = PackColor(r, g, b, a);
		}

		public Color(int r, int g, int b, int a) : this(ClampByte(r), ClampByte(g), ClampByte(b), ClampByte(a)) {
		}

		public Color(int r, int g, int b) : this(r, g, b, 255) {
		}

		/// <summary>
		/// With premultiply, the colour channels are scaled by alpha, as premultiplied textures
		/// store them.
		/// </summary>
		public Color(int r, int g, int b, int a, bool premultiply)
			: this(premultiply ? r * a / 255 : r, premultiply ? g * a / 255 : g, premultiply ? b * a / 255 : b, a) {
		}

		/// <summary>
		/// Channels from 0 to 1.
		/// </summary>
		public Color(float r, float g, float b, float a) : this((int)(r * 255f + 0.5f), (int)(g * 255f + 0.5f), (int)(b * 255f + 0.5f), (int)(a * 255f + 0.5f)) {
		}

		public byte A { get => (byte)(Argb >> 24); set => Argb = (Argb & 0x00FFFFFFu) | ((uint)value << 24); }
		public byte R { get => (byte)(Argb >> 16); set => Argb = (Argb & 0xFF00FFFFu) | ((uint)value << 16); }
		public byte G { get => (byte)(Argb >> 8); set => Argb = (Argb & 0xFFFF00FFu) | ((uint)value << 8); }
		public byte B { get => (byte)Argb; set => Argb = (Argb & 0xFFFFFF00u) | value; }

		private static byte ClampByte(int value) => (byte)(value < 0 ? 0 : value > 255 ? 255 : value);

		public static uint PackColor(byte r, byte g, byte b, byte a) => ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;

		/// <summary>
		/// A pixel stored as the bytes A, R, G, B, read as one uint on this machine.
		/// </summary>
		public static Color BigEndianToPlatformEndian(uint value) => new Color(BitConverter.IsLittleEndian ? BinaryPrimitives.ReverseEndianness(value) : value);

		/// <summary>
		/// Channel by channel, as a tint: white leaves a colour as it is.
		/// </summary>
		public static void Multiply(in Color value1, in Color value2, out Color result) {
			uint a = (uint)(value1.A * value2.A + 127) / 255;
			uint r = (uint)(value1.R * value2.R + 127) / 255;
			uint g = (uint)(value1.G * value2.G + 127) / 255;
			uint b = (uint)(value1.B * value2.B + 127) / 255;
			result.Argb = (a << 24) | (r << 16) | (g << 8) | b;
		}

		public static Color Multiply(Color value1, Color value2) {
			Multiply(in value1, in value2, out var result);
			return result;
		}

		public static Color LinearInterpolation(Color value1, Color value2, float amount) {
			return new Color(
				(int)(value1.R + (value2.R - value1.R) * amount + 0.5f),
				(int)(value1.G + (value2.G - value1.G) * amount + 0.5f),
				(int)(value1.B + (value2.B - value1.B) * amount + 0.5f),
				(int)(value1.A + (value2.A - value1.A) * amount + 0.5f));
		}

		public static void LinearInterpolation(in Color value1, in Color value2, float amount, out Color result) => result = LinearInterpolation(value1, value2, amount);

		/// <summary>
		/// Channel sums, held at 255.
		/// </summary>
		public static Color operator +(Color a, Color b) => new Color(a.R + b.R, a.G + b.G, a.B + b.B, a.A + b.A);

		public static Color operator *(Color a, Color b) => Multiply(a, b);

		public static bool operator ==(Color a, Color b) => a.Argb == b.Argb;
		public static bool operator !=(Color a, Color b) => a.Argb != b.Argb;

		public bool Equals(Color other) => Argb == other.Argb;

		public override bool Equals(object obj) => obj is Color other && Equals(other);

		public override int GetHashCode() => (int)Argb;

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
	}
}
