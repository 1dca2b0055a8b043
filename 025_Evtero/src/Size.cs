/*
 * Whole-pixel width and height with value equality. Adding and subtracting work field by field,
 * and the size converts to SizeF. Interpolation rounds to whole pixels and is also exposed as a
 * cached delegate. The static Equals(in, in) underlies ==, != and both instance Equals overloads.
 */
using System;

namespace Evtero {
	/// <summary>
	/// Whole-pixel width and height.
	/// </summary>
	public struct Size : IEquatable<Size> {
		public int Width;
		public int Height;

		public static Size Empty = new Size(0, 0);

		/// <summary>
		/// A single delegate instance for the interpolation, so passing it on needs no new
		/// conversion.
		/// </summary>
		public static readonly Func<Size, Size, float, Size> LinearInterpolationDelegate = LinearInterpolation;

		public Size(int width, int height) {
			Width = width;
			Height = height;
		}

		/// <summary>
		/// The whole parts of a fractional size.
		/// </summary>
		public Size(SizeF size) : this((int)size.Width, (int)size.Height) {
		}

		/// <summary>
		/// True only when both fields are zero: (0, 5) is not zero.
		/// </summary>
		public static bool IsValueZero(in Size size) => size.Width == 0 && size.Height == 0;

		public static void ToSizeF(in Size size, out SizeF result) {
			result.Width = size.Width;
			result.Height = size.Height;
		}

		public static SizeF ToSizeF(in Size size) => new SizeF(size.Width, size.Height);

		/// <summary>
		/// Math.Round uses banker's rounding by default. For a width going from 10 to 20 with
		/// amount 0.25: 10 + 10 × 0.25 = 12.5, which rounds to 12. An amount outside 0 to 1
		/// extrapolates.
		/// </summary>
		public static Size LinearInterpolation(Size value1, Size value2, float amount) {
			return new Size((int)Math.Round(value1.Width + (value2.Width - value1.Width) * amount),
				(int)Math.Round(value1.Height + (value2.Height - value1.Height) * amount));
		}

		/// <summary>
		/// Compares Width and Height exactly; the same rule drives ==, != and both instance Equals
		/// methods.
		/// </summary>
		public static bool Equals(in Size value1, in Size value2) => value1.Width == value2.Width && value1.Height == value2.Height;

		public static Size operator +(Size a, Size b) => new Size(a.Width + b.Width, a.Height + b.Height);
		public static Size operator -(Size a, Size b) => new Size(a.Width - b.Width, a.Height - b.Height);

		public static bool operator ==(Size a, Size b) => Equals(in a, in b);
		public static bool operator !=(Size a, Size b) => !Equals(in a, in b);

		public bool Equals(Size other) => Equals(in this, in other);

		public override bool Equals(object obj) => obj is Size other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(Width, Height);

		public override string ToString() => $"{{Width:{Width} Height:{Height}}}";
	}
}
