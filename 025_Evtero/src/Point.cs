/*
 * A pair of integer coordinates with value equality, squared distance and rounding from a float
 * vector.
 */
using System;

namespace Evtero {
	/// <summary>
	/// A whole-pixel position.
	/// </summary>
	public struct Point : IEquatable<Point> {
		public int X;
		public int Y;

		public static readonly Point Zero = new Point(0, 0);

		public Point(int x, int y) {
			X = x;
			Y = y;
		}

		/// <summary>
		/// Skips the square root; for (1, 2) and (4, 6) the result is 9 + 16 = 25.
		/// </summary>
		public static int DistanceSquared(in Point value1, in Point value2) {
			int dx = value1.X - value2.X;
			int dy = value1.Y - value2.Y;
			return dx * dx + dy * dy;
		}

		/// <summary>
		/// Rounds each coordinate to the nearest whole number.
		/// </summary>
		public static void FromVector(in Vector2D vector, out Point result) {
			// Math.Round with no mode rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
			result.X = (int)Math.Round(vector.X);
			result.Y = (int)Math.Round(vector.Y);
		}

		public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Point a, Point b) => !(a == b);

		public bool Equals(Point other) => X == other.X && Y == other.Y;

		public override bool Equals(object obj) => obj is Point other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(X, Y);

		public override string ToString() => $"{{X:{X} Y:{Y}}}";
	}
}
