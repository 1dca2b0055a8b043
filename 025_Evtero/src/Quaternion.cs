/*
 * Holds a rotation as four floats, rebuilds one from a rotation matrix, and compares field by
 * field.
 */
using System;

namespace Evtero {
	/// <summary>
	/// Rotation as (X, Y, Z) = axis * sin(angle / 2) and W = cos(angle / 2), matching
	/// Matrix4D.CreateFromQuaternion.
	/// </summary>
	public struct Quaternion : IEquatable<Quaternion> {
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Quaternion Identity = new Quaternion(0f, 0f, 0f, 1f);

		public Quaternion(float x, float y, float z, float w) {
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// Inverse of Matrix4D.CreateFromQuaternion for a pure rotation (row-vector layout, so
		/// M12 - M21 = 4ZW). Picks the largest diagonal term to stay stable near 180 degrees.
		/// </summary>
		public static void CreateFromRotationMatrix(in Matrix4D matrix, out Quaternion result) {
			// For a unit quaternion the trace equals 4W² - 1, so a positive trace means W is large
			// enough to divide by.
			float trace = matrix.M11 + matrix.M22 + matrix.M33;
			if (trace > 0f) {
				// Here s = 2W; the identity matrix gives trace 3, s = 2 and W = 1, and with s
				// turned into 0.25 it gives X = Y = Z = 0.
				float s = (float)Math.Sqrt(trace + 1f);
				result.W = s * 0.5f;
				s = 0.5f / s;
				result.X = (matrix.M23 - matrix.M32) * s;
				result.Y = (matrix.M31 - matrix.M13) * s;
				result.Z = (matrix.M12 - matrix.M21) * s;
			} else if (matrix.M11 >= matrix.M22 && matrix.M11 >= matrix.M33) {
				// In this branch X is the largest component: 1 + M11 - M22 - M33 equals 4X², so s
				// = 2X, and inv divides the other sums by 4X.
				float s = (float)Math.Sqrt(1f + matrix.M11 - matrix.M22 - matrix.M33);
				float inv = 0.5f / s;
				result.X = 0.5f * s;
				result.Y = (matrix.M12 + matrix.M21) * inv;
				result.Z = (matrix.M13 + matrix.M31) * inv;
				result.W = (matrix.M23 - matrix.M32) * inv;
			} else if (matrix.M22 > matrix.M33) {
				// The same steps with Y as the largest component, and in the last branch with Z.
				float s = (float)Math.Sqrt(1f + matrix.M22 - matrix.M11 - matrix.M33);
				float inv = 0.5f / s;
				result.X = (matrix.M21 + matrix.M12) * inv;
				result.Y = 0.5f * s;
				result.Z = (matrix.M32 + matrix.M23) * inv;
				result.W = (matrix.M31 - matrix.M13) * inv;
			} else {
				float s = (float)Math.Sqrt(1f + matrix.M33 - matrix.M11 - matrix.M22);
				float inv = 0.5f / s;
				result.X = (matrix.M31 + matrix.M13) * inv;
				result.Y = (matrix.M32 + matrix.M23) * inv;
				result.Z = 0.5f * s;
				result.W = (matrix.M12 - matrix.M21) * inv;
			}
		}

		/// <summary>
		/// Compares exactly, so q and -q are not equal even though they give the same rotation.
		/// </summary>
		public bool Equals(Quaternion other) => X == other.X && Y == other.Y && Z == other.Z && W == other.W;

		public override bool Equals(object obj) => obj is Quaternion other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
	}
}
