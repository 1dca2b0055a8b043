/*
 * An integer rectangle with value equality, edge and containment tests, conversions to float
 * forms, and rounded interpolation between two rectangles.
 */
using System;

namespace Evtero {
	/// <summary>
	/// A whole-pixel rectangle from (X, Y) with Width and Height. Empty when it has no area;
	/// invalid when a side is negative (Invalid marks "no rectangle").
	/// </summary>
	public struct Rectangle : IEquatable<Rectangle> {
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public static readonly Rectangle Empty = new Rectangle(0, 0, 0, 0);
		/// <summary>
		/// Invalid also counts as empty because its sides are negative; Empty has zero sides and is
		/// not invalid.
		/// </summary>
		public static readonly Rectangle Invalid = new Rectangle(0, 0, -1, -1);

		/// <summary>
		/// The interpolation held as a delegate once, so each use passes the same delegate
		/// instance.
		/// </summary>
		public static readonly Func<Rectangle, Rectangle, float, Rectangle> LinearInterpolationDelegate = LinearInterpolation;

		public Rectangle(int x, int y, int width, int height) {
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Places the size at the origin.
		/// </summary>
		public Rectangle(Size size) : this(0, 0, size.Width, size.Height) {
		}

		/// <summary>
		/// The position's coordinates are cut to whole units.
		/// </summary>
		public Rectangle(Vector2D position, Size size) : this((int)position.X, (int)position.Y, size.Width, size.Height) {
		}

		/// <summary>
		/// True only for the all-zero value, so a zero-size rectangle elsewhere is empty but not
		/// zero.
		/// </summary>
		public static bool IsValueZero(in Rectangle rectangle) => rectangle.X == 0 && rectangle.Y == 0 && rectangle.Width == 0 && rectangle.Height == 0;

		/// <summary>
		/// A side of zero or less makes a rectangle empty, so every invalid rectangle is also
		/// empty.
		/// </summary>
		public static bool IsValueEmpty(in Rectangle rectangle) => rectangle.Width <= 0 || rectangle.Height <= 0;

		public static bool IsValueInvalid(in Rectangle rectangle) => rectangle.Width < 0 || rectangle.Height < 0;

		// The edges by the names the machines use (the slot coordinate system's left and top).
		public int Left => X;

		public int Top => Y;

		/// <summary>
		/// Right and bottom are exclusive: X 10 with Width 5 gives 15, the first column outside,
		/// which matches Contains.
		/// </summary>
		public static int GetRight(in Rectangle rectangle) => rectangle.X + rectangle.Width;

		public static int GetBottom(in Rectangle rectangle) => rectangle.Y + rectangle.Height;

		public static void GetPosition(in Rectangle rectangle, out Vector2D result) {
			result.X = rectangle.X;
			result.Y = rectangle.Y;
		}

		public static void ToSize(in Rectangle rectangle, out Size result) {
			result.Width = rectangle.Width;
			result.Height = rectangle.Height;
		}

		public static void ToSizeF(in Rectangle rectangle, out SizeF result) {
			result.Width = rectangle.Width;
			result.Height = rectangle.Height;
		}

		public static RectangleF ToRectangleF(in Rectangle rectangle) => new RectangleF(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

		public static void ToRectangleF(ref Rectangle rectangle, ref RectangleF result) => result = ToRectangleF(in rectangle);

		/// <summary>
		/// Left and top edges are inside, right and bottom edges are not.
		/// </summary>
		public static bool Contains(in Rectangle rectangle, in Vector2D point) =>
			point.X >= rectangle.X && point.Y >= rectangle.Y && point.X < rectangle.X + rectangle.Width && point.Y < rectangle.Y + rectangle.Height;

		/// <summary>
		/// Each field moves amount of the way and is rounded half to even; going from X 0 to X 5 at
		/// 0.5 gives 2.5, which becomes 2. An amount outside 0 to 1 carries the result beyond
		/// either input.
		/// </summary>
		public static Rectangle LinearInterpolation(Rectangle value1, Rectangle value2, float amount) {
			return new Rectangle(
				(int)Math.Round(value1.X + (value2.X - value1.X) * amount),
				(int)Math.Round(value1.Y + (value2.Y - value1.Y) * amount),
				(int)Math.Round(value1.Width + (value2.Width - value1.Width) * amount),
				(int)Math.Round(value1.Height + (value2.Height - value1.Height) * amount));
		}

		/// <summary>
		/// All four fields must match, so two empty rectangles at different places are not equal.
		/// </summary>
		public static bool Equals(in Rectangle value1, in Rectangle value2) =>
			value1.X == value2.X && value1.Y == value2.Y && value1.Width == value2.Width && value1.Height == value2.Height;

		public Size ToSize() => new Size(Width, Height);

		public static explicit operator RectangleF(Rectangle rectangle) => ToRectangleF(in rectangle);

		public static bool operator ==(Rectangle a, Rectangle b) => Equals(in a, in b);
		public static bool operator !=(Rectangle a, Rectangle b) => !Equals(in a, in b);

		public bool Equals(Rectangle other) => Equals(in this, in other);

		public override bool Equals(object obj) => obj is Rectangle other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

		public override string ToString() => $"{{X:{X} Y:{Y} Width:{Width} Height:{Height}}}";
	}
}
