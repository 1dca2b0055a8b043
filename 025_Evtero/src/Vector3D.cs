/*
 * A three-float value type with operators that return new values, static helpers that take inputs
 * by in and write an out result, interpolation, exact equality and locale-independent text. The
 * helpers write the result one component at a time, so each must finish reading what it needs
 * before it overwrites a field of an aliased argument.
 */
using System;
using System.Globalization;
using Evtero.Utils;

namespace Evtero {
	/// <summary>
	/// Three floats in declaration order. Like Vector2D, the static helpers work by reference so the
	/// result may alias an argument.
	/// </summary>
	public struct Vector3D : IEquatable<Vector3D> {
		public float X;
		public float Y;
		public float Z;

		public static readonly Vector3D Zero = new Vector3D(0f, 0f, 0f);
		public static readonly Vector3D One = new Vector3D(1f, 1f, 1f);
		public static Vector3D Up = new Vector3D(0f, 1f, 0f);
		/// <summary>
		/// Towards the viewer, +Z, as in a right-handed view space.
		/// </summary>
		public static readonly Vector3D Backward = new Vector3D(0f, 0f, 1f);

		/// <summary>
		/// Cached once, so callers that need LinearInterpolation as a Func share one delegate
		/// instead of converting the method group on every use.
		/// </summary>
		public static readonly Func<Vector3D, Vector3D, float, Vector3D> LinearInterpolationDelegate = LinearInterpolation;

		public Vector3D(float x, float y, float z) {
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// Takes X and Y from the 2D vector and adds the given z.
		/// </summary>
		public Vector3D(Vector2D value, float z) : this(value.X, value.Y, z) {
		}

		public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Vector3D operator -(Vector3D a) => new Vector3D(-a.X, -a.Y, -a.Z);
		public static Vector3D operator *(Vector3D a, float s) => new Vector3D(a.X * s, a.Y * s, a.Z * s);
		/// <summary>
		/// Compares components exactly with no tolerance, so a vector holding NaN is never equal to
		/// itself.
		/// </summary>
		public static bool operator ==(Vector3D a, Vector3D b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Vector3D a, Vector3D b) => !(a == b);

		public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);

		public static void Add(in Vector3D value1, in Vector3D value2, out Vector3D result) {
			result.X = value1.X + value2.X;
			result.Y = value1.Y + value2.Y;
			result.Z = value1.Z + value2.Z;
		}

		public static void Subtract(in Vector3D value1, in Vector3D value2, out Vector3D result) {
			result.X = value1.X - value2.X;
			result.Y = value1.Y - value2.Y;
			result.Z = value1.Z - value2.Z;
		}

		public static void Multiply(in Vector3D value, float scale, out Vector3D result) {
			result.X = value.X * scale;
			result.Y = value.Y * scale;
			result.Z = value.Z * scale;
		}

		public static void Negate(in Vector3D value, out Vector3D result) {
			result.X = -value.X;
			result.Y = -value.Y;
			result.Z = -value.Z;
		}

		public static float Dot(in Vector3D value1, in Vector3D value2) => value1.X * value2.X + value1.Y * value2.Y + value1.Z * value2.Z;

		/// <summary>
		/// Computes all three components into locals before writing, so a result that aliases
		/// value1 or value2 still uses the original inputs; (1,0,0) crossed with (0,1,0) gives
		/// (0,0,1).
		/// </summary>
		public static void Cross(in Vector3D value1, in Vector3D value2, out Vector3D result) {
			float x = value1.Y * value2.Z - value1.Z * value2.Y;
			float y = value1.Z * value2.X - value1.X * value2.Z;
			float z = value1.X * value2.Y - value1.Y * value2.X;
			result.X = x;
			result.Y = y;
			result.Z = z;
		}

		/// <summary>
		/// The zero vector stays zero.
		/// </summary>
		public static void Normalize(in Vector3D value, out Vector3D result) {
			float length = (float)Math.Sqrt(value.X * value.X + value.Y * value.Y + value.Z * value.Z);
			// A zero length gives a factor of 0 rather than a division by zero, so the result is
			// (0,0,0) instead of NaN; (3,0,4) has length 5, factor 0.2, giving (0.6,0,0.8).
			float inv = length == 0f ? 0f : 1f / length;
			result.X = value.X * inv;
			result.Y = value.Y * inv;
			result.Z = value.Z * inv;
		}

		public static void ToRadians(in Vector3D degrees, out Vector3D result) {
			result.X = MathHelper.ToRadians(degrees.X);
			result.Y = MathHelper.ToRadians(degrees.Y);
			result.Z = MathHelper.ToRadians(degrees.Z);
		}

		public static void ToDegrees(in Vector3D radians, out Vector3D result) {
			result.X = MathHelper.ToDegrees(radians.X);
			result.Y = MathHelper.ToDegrees(radians.Y);
			result.Z = MathHelper.ToDegrees(radians.Z);
		}

		public static Vector3D LinearInterpolation(Vector3D value1, Vector3D value2, float amount) {
			// The amount is not clamped, so 0 gives value1, 1 gives value2 and values outside 0..1
			// extrapolate; (0,0,0) to (10,20,30) at 0.5 gives (5,10,15).
			return new Vector3D(value1.X + (value2.X - value1.X) * amount, value1.Y + (value2.Y - value1.Y) * amount,
				value1.Z + (value2.Z - value1.Z) * amount);
		}

		public static bool Equals(in Vector3D value1, in Vector3D value2) => value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z;

		public bool Equals(Vector3D other) => X == other.X && Y == other.Y && Z == other.Z;

		public override bool Equals(object obj) => obj is Vector3D other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(X, Y, Z);

		/// <summary>
		/// The invariant culture keeps the decimal point as '.' on every locale, and the doubled
		/// braces print literal braces, as in {X:1.5 Y:2 Z:3}.
		/// </summary>
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X:{0} Y:{1} Z:{2}}}", X, Y, Z);
	}
}
