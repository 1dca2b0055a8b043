/*
 * Holds a 2D float vector for positions, directions and scales. It offers two styles of
 * arithmetic: operators and value-returning methods that build new vectors, and in/out methods
 * that write into a caller's result. Most in/out helpers compute each output component from the
 * same input components, so an input can also serve as the result. Distance, interpolation, curve
 * and intersection helpers build on these sums and products. Equality compares both floats
 * exactly.
 */
using System;
using System.Globalization;
using Evtero.Utils;

namespace Evtero {
	/// <summary>
	/// Two floats in declaration order, so arrays of it can be handed to vertex buffers and
	/// particle memory as they stand. The static helpers take and give by reference, so the result
	/// may be one of the arguments.
	/// </summary>
	public struct Vector2D : IEquatable<Vector2D> {
		public float X;
		public float Y;

		/// <summary>
		/// Normalize and Intersection give this value for their degenerate inputs.
		/// </summary>
		public static readonly Vector2D Zero = new Vector2D(0f, 0f);
		public static readonly Vector2D One = new Vector2D(1f, 1f);
		public static readonly Vector2D UnitX = new Vector2D(1f, 0f);
		public static readonly Vector2D UnitY = new Vector2D(0f, 1f);
		public static readonly Vector2D Infinity = new Vector2D(float.PositiveInfinity, float.PositiveInfinity);

		/// <summary>
		/// Has the same (start, end, amount) Func shape as the MathHelper interpolation delegates
		/// and is bound to LinearInterpolation.
		/// </summary>
		public static readonly Func<Vector2D, Vector2D, float, Vector2D> LinearInterpolationDelegate = LinearInterpolation;

		public Vector2D(float x, float y) {
			X = x;
			Y = y;
		}

		public Vector2D(Point point) {
			X = point.X;
			Y = point.Y;
		}

		public Vector2D(Vector2D vector) {
			X = vector.X;
			Y = vector.Y;
		}

		public Vector2D(float value) {
			X = value;
			Y = value;
		}

		public float Length() => (float)Math.Sqrt(X * X + Y * Y);

		/// <summary>
		/// Skips the square root, so it is cheaper for comparing lengths.
		/// </summary>
		public float LengthSquared() => X * X + Y * Y;

		public static Vector2D operator +(Vector2D a, Vector2D b) => new Vector2D(a.X + b.X, a.Y + b.Y);
		public static Vector2D operator -(Vector2D a, Vector2D b) => new Vector2D(a.X - b.X, a.Y - b.Y);
		public static Vector2D operator -(Vector2D a) => new Vector2D(-a.X, -a.Y);
		/// <summary>
		/// Multiplies component by component rather than taking a dot product: (2, 3) * (4, 5) is
		/// (8, 15).
		/// </summary>
		public static Vector2D operator *(Vector2D a, Vector2D b) => new Vector2D(a.X * b.X, a.Y * b.Y);
		public static Vector2D operator *(Vector2D a, float s) => new Vector2D(a.X * s, a.Y * s);
		public static Vector2D operator *(float s, Vector2D a) => new Vector2D(a.X * s, a.Y * s);
		/// <summary>
		/// Follows float division rules, so (1, 0) / (0, 0) gives (infinity, NaN).
		/// </summary>
		public static Vector2D operator /(Vector2D a, Vector2D b) => new Vector2D(a.X / b.X, a.Y / b.Y);
		public static Vector2D operator /(Vector2D a, float s) => new Vector2D(a.X / s, a.Y / s);
		/// <summary>
		/// Compares the floats exactly, so a vector holding NaN is never equal to itself.
		/// </summary>
		public static bool operator ==(Vector2D a, Vector2D b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Vector2D a, Vector2D b) => a.X != b.X || a.Y != b.Y;

		public static void Create(float x, float y, out Vector2D result) {
			result.X = x;
			result.Y = y;
		}

		public static void FromPoint(in Point point, out Vector2D result) {
			result.X = point.X;
			result.Y = point.Y;
		}

		/// <summary>
		/// These value forms return new vectors; the in/out forms below write into a caller's
		/// variable instead.
		/// </summary>
		public static Vector2D Add(Vector2D value1, Vector2D value2) => new Vector2D(value1.X + value2.X, value1.Y + value2.Y);
		public static Vector2D Subtract(Vector2D value1, Vector2D value2) => new Vector2D(value1.X - value2.X, value1.Y - value2.Y);
		public static Vector2D Multiply(Vector2D value1, Vector2D value2) => new Vector2D(value1.X * value2.X, value1.Y * value2.Y);
		public static Vector2D Multiply(Vector2D value, float scale) => new Vector2D(value.X * scale, value.Y * scale);
		public static Vector2D Divide(Vector2D value1, Vector2D value2) => new Vector2D(value1.X / value2.X, value1.Y / value2.Y);
		public static Vector2D Divide(Vector2D value, float divider) => new Vector2D(value.X / divider, value.Y / divider);

		/// <summary>
		/// Each result component reads only the same components of the inputs, so result may be
		/// value1 or value2.
		/// </summary>
		public static void Add(in Vector2D value1, in Vector2D value2, out Vector2D result) {
			result.X = value1.X + value2.X;
			result.Y = value1.Y + value2.Y;
		}

		/// <summary>
		/// Takes amount off both coordinates.
		/// </summary>
		public static void Subtract(in Vector2D value, float amount, out Vector2D result) {
			// Example: (5, 7) less 2 gives (3, 5).
			result.X = value.X - amount;
			result.Y = value.Y - amount;
		}

		public static void Subtract(in Vector2D value1, in Vector2D value2, out Vector2D result) {
			result.X = value1.X - value2.X;
			result.Y = value1.Y - value2.Y;
		}

		/// <summary>
		/// Short name for the vector Subtract.
		/// </summary>
		public static void Sub(in Vector2D value1, in Vector2D value2, out Vector2D result) => Subtract(in value1, in value2, out result);

		public static void Multiply(in Vector2D value1, in Vector2D value2, out Vector2D result) {
			result.X = value1.X * value2.X;
			result.Y = value1.Y * value2.Y;
		}

		public static void Multiply(in Vector2D value, float scale, out Vector2D result) {
			result.X = value.X * scale;
			result.Y = value.Y * scale;
		}

		/// <summary>
		/// Short name for the scalar Multiply.
		/// </summary>
		public static void Mul(in Vector2D value, float scale, out Vector2D result) => Multiply(in value, scale, out result);

		public static void Divide(in Vector2D value1, in Vector2D value2, out Vector2D result) {
			result.X = value1.X / value2.X;
			result.Y = value1.Y / value2.Y;
		}

		public static void Divide(in Vector2D value, float divider, out Vector2D result) {
			// Multiplies by the reciprocal instead of dividing twice. A zero divider makes inv
			// infinite, so a zero component becomes NaN.
			float inv = 1f / divider;
			result.X = value.X * inv;
			result.Y = value.Y * inv;
		}

		public static void Negate(in Vector2D value, out Vector2D result) {
			result.X = -value.X;
			result.Y = -value.Y;
		}

		/// <summary>
		/// Same result as the instance Length, read through a reference.
		/// </summary>
		public static float Length(in Vector2D value) => (float)Math.Sqrt(value.X * value.X + value.Y * value.Y);

		/// <summary>
		/// One over the length of (x, y); infinity for the zero vector.
		/// </summary>
		public static float InvLength(float x, float y) => 1f / (float)Math.Sqrt(x * x + y * y);

		public static float Distance(in Vector2D value1, in Vector2D value2) {
			float dx = value1.X - value2.X;
			float dy = value1.Y - value2.Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		public static void Distance(in Vector2D value1, in Vector2D value2, out float result) => result = Distance(in value1, in value2);

		/// <summary>
		/// Skips the square root, so it suits comparing which point is nearer.
		/// </summary>
		public static float DistanceSquared(in Vector2D value1, in Vector2D value2) {
			float dx = value1.X - value2.X;
			float dy = value1.Y - value2.Y;
			return dx * dx + dy * dy;
		}

		/// <summary>
		/// The zero vector stays zero instead of becoming NaN.
		/// </summary>
		public static void Normalize(in Vector2D value, out Vector2D result) {
			// Example: (3, 4) has length 5, so inv is 0.2 and the result is (0.6, 0.8).
			float length = (float)Math.Sqrt(value.X * value.X + value.Y * value.Y);
			// Only an exact zero length is caught here.
			if (length == 0f) {
				result = Zero;
				return;
			}
			float inv = 1f / length;
			result.X = value.X * inv;
			result.Y = value.Y * inv;
		}

		/// <summary>
		/// Example: (1, 0) and (0, 1) give 0. The sign shows whether the two point the same way or
		/// opposite ways.
		/// </summary>
		public static float Dot(in Vector2D value1, in Vector2D value2) => value1.X * value2.X + value1.Y * value2.Y;

		/// <summary>
		/// The z of the 3D cross product: positive when value2 turns counter-clockwise from value1.
		/// </summary>
		public static void Cross(in Vector2D value1, in Vector2D value2, out float result) => result = value1.X * value2.Y - value1.Y * value2.X;

		/// <summary>
		/// The vector turned a quarter: (-Y, X).
		/// </summary>
		public static Vector2D Orthogonal(in Vector2D value) => new Vector2D(-value.Y, value.X);

		/// <summary>
		/// Angle in radians of the direction from one point to the other, measured from the X axis.
		/// </summary>
		public static float Angle(in Vector2D from, in Vector2D to) => (float)Math.Atan2(to.Y - from.Y, to.X - from.X);

		/// <summary>
		/// Converts each component on its own: (180, 90) becomes (PI, PI / 2).
		/// </summary>
		public static void ToRadians(in Vector2D degrees, out Vector2D result) {
			result.X = MathHelper.ToRadians(degrees.X);
			result.Y = MathHelper.ToRadians(degrees.Y);
		}

		public static void ToDegrees(in Vector2D radians, out Vector2D result) {
			result.X = MathHelper.ToDegrees(radians.X);
			result.Y = MathHelper.ToDegrees(radians.Y);
		}

		/// <summary>
		/// value1 at 0, value2 at 1.
		/// </summary>
		public static void Mix(in Vector2D value1, in Vector2D value2, float amount, out Vector2D result) {
			// An amount outside 0..1 extrapolates: from (0, 0) to (1, 1) with amount 2 gives (2,
			// 2).
			result.X = value1.X + (value2.X - value1.X) * amount;
			result.Y = value1.Y + (value2.Y - value1.Y) * amount;
		}

		public static Vector2D LinearInterpolation(Vector2D value1, Vector2D value2, float amount) {
			Mix(in value1, in value2, amount, out var result);
			return result;
		}

		public static void LinearInterpolation(in Vector2D value1, in Vector2D value2, float amount, out Vector2D result) => Mix(in value1, in value2, amount, out result);

		/// <summary>
		/// Quadratic Bezier through v0 and v2 with the control point v1.
		/// </summary>
		public static void BezierInterpolation(in Vector2D v0, in Vector2D v1, in Vector2D v2, float t, out Vector2D result) {
			float u = 1f - t;
			// The weights add up to (u + t) squared, which is 1. At t = 0.5 they are 0.25, 0.5 and
			// 0.25.
			float a = u * u, b = 2f * u * t, c = t * t;
			result.X = a * v0.X + b * v1.X + c * v2.X;
			result.Y = a * v0.Y + b * v1.Y + c * v2.Y;
		}

		/// <summary>
		/// Cubic Bezier from v0 to v3 with the control points v1 and v2.
		/// </summary>
		public static void CubicBezierInterpolation(in Vector2D v0, in Vector2D v1, in Vector2D v2, in Vector2D v3, float t, out Vector2D result) {
			// Runs the scalar cubic Bezier on X and Y separately.
			result.X = MathHelper.CubicBezierInterpolation(v0.X, v1.X, v2.X, v3.X, t);
			result.Y = MathHelper.CubicBezierInterpolation(v0.Y, v1.Y, v2.Y, v3.Y, t);
		}

		public static Vector2D CubicBezierInterpolation(Vector2D v0, Vector2D v1, Vector2D v2, Vector2D v3, float t) {
			CubicBezierInterpolation(in v0, in v1, in v2, in v3, t, out var result);
			return result;
		}

		/// <summary>
		/// Catmull-Rom through value2 and value3, shaped by their neighbours.
		/// </summary>
		public static Vector2D CubicInterpolation(Vector2D value1, Vector2D value2, Vector2D value3, Vector2D value4, float amount) {
			// At amount 0 the weights reduce to value2 alone, and at 1 to value3 alone.
			return new Vector2D(MathHelper.CubicInterpolation(value1.X, value2.X, value3.X, value4.X, amount),
				MathHelper.CubicInterpolation(value1.Y, value2.Y, value3.Y, value4.Y, amount));
		}

		/// <summary>
		/// Where the lines through a1-a2 and b1-b2 cross; false when they are parallel.
		/// </summary>
		public static bool Intersection(in Vector2D a1, in Vector2D a2, in Vector2D b1, in Vector2D b2, out Vector2D result) {
			// This is the cross product of the two directions. It is zero for parallel lines and
			// when either pair holds the same point twice.
			float d = (a2.X - a1.X) * (b2.Y - b1.Y) - (a2.Y - a1.Y) * (b2.X - b1.X);
			if (d == 0f) {
				result = Zero;
				return false;
			}
			// t is the position along a1 to a2. Values outside 0..1 mean the lines cross beyond
			// that pair. Example: a from (0, 0) to (2, 2) and b from (0, 2) to (2, 0) give d = -8
			// and t = 0.5, so the result is (1, 1).
			float t = ((b1.X - a1.X) * (b2.Y - b1.Y) - (b1.Y - a1.Y) * (b2.X - b1.X)) / d;
			result.X = a1.X + t * (a2.X - a1.X);
			result.Y = a1.Y + t * (a2.Y - a1.Y);
			return true;
		}

		/// <summary>
		/// Exact comparison, the same as the == operator.
		/// </summary>
		public static bool Equals(in Vector2D value1, in Vector2D value2) => value1.X == value2.X && value1.Y == value2.Y;

		public bool Equals(Vector2D other) => X == other.X && Y == other.Y;

		/// <summary>
		/// Only a boxed Vector2D can be equal; any other object gives false.
		/// </summary>
		public override bool Equals(object obj) => obj is Vector2D other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(X, Y);

		/// <summary>
		/// The invariant culture keeps the decimal point a dot, as in {X:1.5 Y:-2}.
		/// </summary>
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X:{0} Y:{1}}}", X, Y);
	}
}
