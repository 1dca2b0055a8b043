using System;

namespace Evtero {
	/// <summary>
	/// Four floats in declaration order, the shape of a vec4 shader parameter.
	/// </summary>
	public struct Vector4D : IEquatable<Vector4D> {
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Vector4D Zero = new Vector4D(0f, 0f, 0f, 0f);
		public static readonly Vector4D One = new Vector4D(1f, 1f, 1f, 1f);

		public Vector4D(float x, float y, float z, float w) {
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public bool Equals(Vector4D other) => X == other.X && Y == other.Y && Z == other.Z && W == other.W;

		public override bool Equals(object obj) => obj is Vector4D other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
	}
}
