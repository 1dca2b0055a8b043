/*
 * Holds a colour as four separate floats and converts to and from the packed Color: each byte is
 * divided by 255 on the way in, and on the way out each float is rounded to the nearest byte and
 * clamped. None of the arithmetic here clamps, so sums, scales and interpolations may leave 0..1
 * until ToColor brings them back. Equality compares each float exactly, with no tolerance.
 */
using System;
using System.Globalization;

namespace Evtero {
	/// <summary>
	/// A colour as four floats from 0 to 1, in the order of a vec4 shader parameter.
	/// </summary>
	public struct ColorF : IEquatable<ColorF> {
		public float R;
		public float G;
		public float B;
		public float A;

		public static ColorF White = new ColorF(1f, 1f, 1f, 1f);
		public static ColorF Black = new ColorF(0f, 0f, 0f, 1f);
		public static ColorF Transparent = new ColorF(0f, 0f, 0f, 0f);
		public static ColorF Fuchsia = new ColorF(1f, 0f, 1f, 1f);

		public static readonly Func<ColorF, ColorF, float, ColorF> LinearInterpolationDelegate = LinearInterpolation;

		public ColorF(float r, float g, float b, float a) {
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public ColorF(float r, float g, float b) : this(r, g, b, 1f) {
		}

		/// <summary>
		/// No rounding happens here: a byte of 128 becomes about 0.50196, and ToColor turns that
		/// back into 128.
		/// </summary>
		public ColorF(in Color color) {
			R = color.R * Color.OneDiv255;
			G = color.G * Color.OneDiv255;
			B = color.B * Color.OneDiv255;
			A = color.A * Color.OneDiv255;
		}

		public static ColorF From(in Color color) => new ColorF(in color);

		/// <summary>
		/// Goes through Color's float constructor, which computes (int)(channel * 255 + 0.5) and
		/// clamps it to 0..255. So 1.2 gives 255, -0.1 gives 0 and 0.5 gives 128.
		/// </summary>
		public Color ToColor() => new Color(R, G, B, A);

		public static void Add(in ColorF value1, in ColorF value2, out ColorF result) {
			result.R = value1.R + value2.R;
			result.G = value1.G + value2.G;
			result.B = value1.B + value2.B;
			result.A = value1.A + value2.A;
		}

		public static void Sub(in ColorF value1, in ColorF value2, out ColorF result) {
			result.R = value1.R - value2.R;
			result.G = value1.G - value2.G;
			result.B = value1.B - value2.B;
			result.A = value1.A - value2.A;
		}

		public static void Multiply(in ColorF value1, in ColorF value2, out ColorF result) {
			result.R = value1.R * value2.R;
			result.G = value1.G * value2.G;
			result.B = value1.B * value2.B;
			result.A = value1.A * value2.A;
		}

		public static void Multiply(in ColorF value, float scale, out ColorF result) {
			result.R = value.R * scale;
			result.G = value.G * scale;
			result.B = value.B * scale;
			result.A = value.A * scale;
		}

		/// <summary>
		/// Multiplies by the reciprocal instead of dividing each channel. A divider of 0 makes the
		/// scale infinite, so a non-zero channel becomes infinite and a zero channel becomes NaN.
		/// </summary>
		public static void Divide(in ColorF value, float divider, out ColorF result) => Multiply(in value, 1f / divider, out result);

		/// <summary>
		/// The amount is not clamped: 0 gives value1, 1 gives value2, and other values extrapolate.
		/// For example, R going from 0.2 to 0.6 at 0.5 gives 0.4, and at 1.5 gives 0.8.
		/// </summary>
		public static ColorF LinearInterpolation(ColorF value1, ColorF value2, float amount) {
			return new ColorF(value1.R + (value2.R - value1.R) * amount, value1.G + (value2.G - value1.G) * amount,
				value1.B + (value2.B - value1.B) * amount, value1.A + (value2.A - value1.A) * amount);
		}

		/// <summary>
		/// Like the static Add, Sub and Multiply methods, these operators work channel by channel
		/// and leave results unclamped.
		/// </summary>
		public static ColorF operator +(ColorF a, ColorF b) => new ColorF(a.R + b.R, a.G + b.G, a.B + b.B, a.A + b.A);
		public static ColorF operator -(ColorF a, ColorF b) => new ColorF(a.R - b.R, a.G - b.G, a.B - b.B, a.A - b.A);
		public static ColorF operator *(ColorF a, ColorF b) => new ColorF(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);
		public static ColorF operator *(ColorF a, float s) => new ColorF(a.R * s, a.G * s, a.B * s, a.A * s);

		/// <summary>
		/// Each channel is compared with plain float equality, so colours that differ by a rounding
		/// error are unequal, and a NaN channel is unequal even to itself.
		/// </summary>
		public static bool Equals(in ColorF value1, in ColorF value2) => EqualsRgb(in value1, in value2) && value1.A == value2.A;

		/// <summary>
		/// Ignores alpha, so a colour and its transparent form match here.
		/// </summary>
		public static bool EqualsRgb(in ColorF value1, in ColorF value2) => value1.R == value2.R && value1.G == value2.G && value1.B == value2.B;

		public bool Equals(ColorF other) => Equals(in this, in other);

		public override bool Equals(object obj) => obj is ColorF other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(R, G, B, A);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
	}
}
