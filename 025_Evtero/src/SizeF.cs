/*
 * Fractional width and height. Equality compares both floats exactly, with no tolerance. ToSize
 * rounds each dimension up to whole pixels: 10.2 becomes 11 and 10.0 stays 10.
 */
using System;

namespace Evtero {
	public struct SizeF : IEquatable<SizeF> {
		public float Width;
		public float Height;

		public static readonly SizeF Empty = new SizeF(0f, 0f);

		public SizeF(float width, float height) {
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Rounds up, so the whole-pixel size covers the fractional one.
		/// </summary>
		public static void ToSize(in SizeF size, out Size result) {
			// Ceiling of a negative value moves it toward zero: -1.5 becomes -1.
			result.Width = (int)Math.Ceiling(size.Width);
			result.Height = (int)Math.Ceiling(size.Height);
		}

		/// <summary>
		/// A NaN field makes the size unequal even to itself, since NaN == NaN is false.
		/// </summary>
		public static bool Equals(in SizeF value1, in SizeF value2) => value1.Width == value2.Width && value1.Height == value2.Height;

		public static bool operator ==(SizeF a, SizeF b) => Equals(in a, in b);
		public static bool operator !=(SizeF a, SizeF b) => !Equals(in a, in b);

		public bool Equals(SizeF other) => Equals(in this, in other);

		public override bool Equals(object obj) => obj is SizeF other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(Width, Height);
	}
}
