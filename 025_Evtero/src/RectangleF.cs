/*
 * A float rectangle with value equality, containment and overlap tests, intersection and union, a
 * covering whole-pixel rectangle, and the bounds after a 2x2 transform. BoundingRectangle is where
 * rectangles meet Matrix2D: the corners are shifted by the origin, transformed, then placed at a
 * position.
 */
using System;
using System.Globalization;

namespace Evtero {
	/// <summary>
	/// A rectangle in world units from (X, Y) with Width and Height; the same empty and invalid
	/// rules as Rectangle.
	/// </summary>
	public struct RectangleF : IEquatable<RectangleF> {
		public float X;
		public float Y;
		public float Width;
		public float Height;

		public static readonly RectangleF Empty = new RectangleF(0f, 0f, 0f, 0f);
		/// <summary>
		/// Invalid's negative sides make it empty as well; Empty is not invalid.
		/// </summary>
		public static readonly RectangleF Invalid = new RectangleF(0f, 0f, -1f, -1f);

		public RectangleF(float x, float y, float width, float height) {
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// The top-left corner (X, Y).
		/// </summary>
		public Vector2D Location => new Vector2D(X, Y);

		/// <summary>
		/// True only for the exact all-zero value, a stricter test than empty.
		/// </summary>
		public static bool IsValueZero(in RectangleF rectangle) => rectangle.X == 0f && rectangle.Y == 0f && rectangle.Width == 0f && rectangle.Height == 0f;

		public static bool IsValueEmpty(in RectangleF rectangle) => rectangle.Width <= 0f || rectangle.Height <= 0f;

		public static bool IsValueInvalid(in RectangleF rectangle) => rectangle.Width < 0f || rectangle.Height < 0f;

		public static float GetRight(in RectangleF rectangle) => rectangle.X + rectangle.Width;

		public static float GetBottom(in RectangleF rectangle) => rectangle.Y + rectangle.Height;

		public static void GetPosition(in RectangleF rectangle, out Vector2D result) {
			result.X = rectangle.X;
			result.Y = rectangle.Y;
		}

		public static void ToSizeF(in RectangleF rectangle, out SizeF result) {
			result.Width = rectangle.Width;
			result.Height = rectangle.Height;
		}

		/// <summary>
		/// The smallest whole-pixel rectangle that covers this one.
		/// </summary>
		public static Rectangle ToRectangle(in RectangleF rectangle) {
			// The edges move out to whole units: (0.5, 1.2, 2, 1) has left 0, top 1, right
			// ceil(2.5) = 3 and bottom ceil(2.2) = 3, giving (0, 1, 3, 2).
			int left = (int)Math.Floor(rectangle.X);
			int top = (int)Math.Floor(rectangle.Y);
			int right = (int)Math.Ceiling(rectangle.X + rectangle.Width);
			int bottom = (int)Math.Ceiling(rectangle.Y + rectangle.Height);
			return new Rectangle(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// Whether the point lies inside; left and top edges count, right and bottom do not.
		/// </summary>
		public static bool Contains(in RectangleF rectangle, in Vector2D point) =>
			point.X >= rectangle.X && point.Y >= rectangle.Y && point.X < rectangle.X + rectangle.Width && point.Y < rectangle.Y + rectangle.Height;

		/// <summary>
		/// Whether inner lies wholly inside outer.
		/// </summary>
		public static bool Contains(in RectangleF outer, in RectangleF inner) =>
			inner.X >= outer.X && inner.Y >= outer.Y && inner.X + inner.Width <= outer.X + outer.Width && inner.Y + inner.Height <= outer.Y + outer.Height;

		/// <summary>
		/// Whether the two share some area; touching edges do not count.
		/// </summary>
		public static bool Intersects(in RectangleF value1, in RectangleF value2) =>
			value1.X < value2.X + value2.Width && value2.X < value1.X + value1.Width &&
			value1.Y < value2.Y + value2.Height && value2.Y < value1.Y + value1.Height;

		/// <summary>
		/// Gives the same answer as Intersects.
		/// </summary>
		public static bool Intersecting(in RectangleF value1, in RectangleF value2) => Intersects(in value1, in value2);

		/// <summary>
		/// The common part; Empty when there is none.
		/// </summary>
		public static void Intersect(in RectangleF value1, in RectangleF value2, out RectangleF result) {
			// The overlap runs from the larger left and top to the smaller right and bottom.
			float left = Math.Max(value1.X, value2.X);
			float top = Math.Max(value1.Y, value2.Y);
			float right = Math.Min(value1.X + value1.Width, value2.X + value2.Width);
			float bottom = Math.Min(value1.Y + value1.Height, value2.Y + value2.Height);
			// Touching or separate rectangles give right <= left or bottom <= top and yield Empty,
			// which sits at (0, 0) rather than where they meet.
			if (right <= left || bottom <= top) {
				result = Empty;
				return;
			}
			result = new RectangleF(left, top, right - left, bottom - top);
		}

		public static void Union(in RectangleF value1, in RectangleF value2, out RectangleF result) {
			// Both inputs count whatever their size, so a union with Empty also reaches to (0, 0).
			float left = Math.Min(value1.X, value2.X);
			float top = Math.Min(value1.Y, value2.Y);
			float right = Math.Max(value1.X + value1.Width, value2.X + value2.Width);
			float bottom = Math.Max(value1.Y + value1.Height, value2.Y + value2.Height);
			result = new RectangleF(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// The axis-aligned bounds of the rectangle after each corner c went through
		/// transform * (c - origin) + position.
		/// </summary>
		public static void BoundingRectangle(in Vector2D position, in Vector2D origin, in RectangleF rectangle, in Matrix2D transform, out RectangleF result) {
			// The extremes start at the opposite ends of the float range, so the first corner sets
			// all four.
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			for (int i = 0; i < 4; i++) {
				// Bit 0 of i picks the left or right edge and bit 1 picks the top or bottom, so i
				// = 0 to 3 visits all four corners.
				var corner = new Vector2D(
					((i & 1) == 0 ? rectangle.X : rectangle.X + rectangle.Width) - origin.X,
					((i & 2) == 0 ? rectangle.Y : rectangle.Y + rectangle.Height) - origin.Y);
				Matrix2D.Multiply(in transform, in corner, out corner);
				minX = Math.Min(minX, corner.X);
				minY = Math.Min(minY, corner.Y);
				maxX = Math.Max(maxX, corner.X);
				maxY = Math.Max(maxY, corner.Y);
			}
			// Example: rectangle (0, 0, 2, 1), origin (1, 0.5), a 90 degree rotation (A 0, B -1, C
			// 1, D 0) and position (10, 10) move the corners to x in -0.5..0.5 and y in -1..1,
			// giving (9.5, 9, 1, 2).
			result = new RectangleF(minX + position.X, minY + position.Y, maxX - minX, maxY - minY);
		}

		/// <summary>
		/// The integer overload converts the rectangle to floats first and otherwise works the same
		/// way.
		/// </summary>
		public static void BoundingRectangle(in Vector2D position, in Vector2D origin, in Rectangle rectangle, in Matrix2D transform, out RectangleF result) =>
			BoundingRectangle(in position, in origin, Rectangle.ToRectangleF(in rectangle), in transform, out result);

		public static RectangleF BoundingRectangle(in Vector2D position, in Vector2D origin, in Rectangle rectangle, in Matrix2D transform) {
			BoundingRectangle(in position, in origin, in rectangle, in transform, out var result);
			return result;
		}

		/// <summary>
		/// Exact float comparison: values that differ by rounding error are not equal, and a NaN
		/// field never compares equal.
		/// </summary>
		public static bool Equals(in RectangleF value1, in RectangleF value2) =>
			value1.X == value2.X && value1.Y == value2.Y && value1.Width == value2.Width && value1.Height == value2.Height;

		public static bool operator ==(RectangleF a, RectangleF b) => Equals(in a, in b);
		public static bool operator !=(RectangleF a, RectangleF b) => !Equals(in a, in b);

		public bool Equals(RectangleF other) => Equals(in this, in other);

		public override bool Equals(object obj) => obj is RectangleF other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

		/// <summary>
		/// The invariant culture keeps the decimal point a dot whatever the current culture is.
		/// </summary>
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X:{0} Y:{1} Width:{2} Height:{3}}}", X, Y, Width, Height);
	}
}
