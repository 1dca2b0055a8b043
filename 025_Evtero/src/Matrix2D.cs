using System;

namespace Evtero {
	/// <summary>
	/// A 2x2 linear transform for column vectors: x' = A x + B y, y' = C x + D y. Matrix4D.Expand
	/// places it into the row-vector 4x4 (A to M11, B to M21, C to M12, D to M22). Translation is
	/// kept apart, in TransformOrigin2D.
	/// </summary>
	public struct Matrix2D : IEquatable<Matrix2D> {
		public float A;
		public float B;
		public float C;
		public float D;

		public static Matrix2D Identity = new Matrix2D(1f, 0f, 0f, 1f);

		public Matrix2D(float a, float b, float c, float d) {
			A = a;
			B = b;
			C = c;
			D = d;
		}

		/// <summary>
		/// Skew angles in radians: X turns the Y axis and Y turns the X axis; equal angles make a
		/// rotation.
		/// </summary>
		public static void CreateSkew(float skewX, float skewY, out Matrix2D result) {
			float cosX = (float)Math.Cos(skewX), sinX = (float)Math.Sin(skewX);
			float cosY = (float)Math.Cos(skewY), sinY = (float)Math.Sin(skewY);
			result.A = cosY;
			result.B = -sinX;
			result.C = sinY;
			result.D = cosX;
		}

		public static void CreateSkew(in Vector2D skew, out Matrix2D result) => CreateSkew(skew.X, skew.Y, out result);

		public static void CreateRotation(float radians, out Matrix2D result) => CreateSkew(radians, radians, out result);

		public static void CreateScale(float scaleX, float scaleY, out Matrix2D result) {
			result.A = scaleX;
			result.B = 0f;
			result.C = 0f;
			result.D = scaleY;
		}

		public static void CreateScale(in Vector2D scale, out Matrix2D result) => CreateScale(scale.X, scale.Y, out result);

		/// <summary>
		/// matrix times the scale: the vector is scaled first, then transformed.
		/// </summary>
		public static void Scale(in Matrix2D matrix, float scaleX, float scaleY, out Matrix2D result) {
			result.A = matrix.A * scaleX;
			result.B = matrix.B * scaleY;
			result.C = matrix.C * scaleX;
			result.D = matrix.D * scaleY;
		}

		public static void Scale(in Matrix2D matrix, in Vector2D scale, out Matrix2D result) => Scale(in matrix, scale.X, scale.Y, out result);

		/// <summary>
		/// matrix1 times matrix2: matrix2 acts first.
		/// </summary>
		public static void Multiply(in Matrix2D matrix1, in Matrix2D matrix2, out Matrix2D result) {
			float a = matrix1.A * matrix2.A + matrix1.B * matrix2.C;
			float b = matrix1.A * matrix2.B + matrix1.B * matrix2.D;
			float c = matrix1.C * matrix2.A + matrix1.D * matrix2.C;
			float d = matrix1.C * matrix2.B + matrix1.D * matrix2.D;
			result.A = a;
			result.B = b;
			result.C = c;
			result.D = d;
		}

		public static void Multiply(in Matrix2D matrix, in Vector2D vector, out Vector2D result) {
			float x = matrix.A * vector.X + matrix.B * vector.Y;
			float y = matrix.C * vector.X + matrix.D * vector.Y;
			result.X = x;
			result.Y = y;
		}

		public static Vector2D Multiply(in Matrix2D matrix, in Vector2D vector) {
			Multiply(in matrix, in vector, out Vector2D result);
			return result;
		}

		public static float Determinant(in Matrix2D matrix) => matrix.A * matrix.D - matrix.B * matrix.C;

		public static void Determinant(in Matrix2D matrix, out float result) => result = Determinant(in matrix);

		/// <summary>
		/// Inverse through a known determinant; a singular matrix gives infinities.
		/// </summary>
		public static void Invert(float determinant, in Matrix2D matrix, out Matrix2D result) {
			float inv = 1f / determinant;
			float a = matrix.D * inv;
			float b = -matrix.B * inv;
			float c = -matrix.C * inv;
			float d = matrix.A * inv;
			result.A = a;
			result.B = b;
			result.C = c;
			result.D = d;
		}

		public static void Invert(in Matrix2D matrix, out Matrix2D result) => Invert(Determinant(in matrix), in matrix, out result);

		/// <summary>
		/// Length of each column: the scale that Scale put on X and on Y, whatever the skew.
		/// </summary>
		public static void ExtractScale(in Matrix2D matrix, out Vector2D result) {
			result.X = (float)Math.Sqrt(matrix.A * matrix.A + matrix.C * matrix.C);
			result.Y = (float)Math.Sqrt(matrix.B * matrix.B + matrix.D * matrix.D);
		}

		/// <summary>
		/// The scale as a diagonal matrix.
		/// </summary>
		public static void ExtractScale(in Matrix2D matrix, out Matrix2D result) {
			ExtractScale(in matrix, out Vector2D scale);
			CreateScale(scale.X, scale.Y, out result);
		}

		public static void ExtractInvScale(in Matrix2D matrix, out Vector2D result) {
			ExtractScale(in matrix, out Vector2D scale);
			result.X = 1f / scale.X;
			result.Y = 1f / scale.Y;
		}

		public static void ExtractInvScale(in Matrix2D matrix, out Matrix2D result) {
			ExtractInvScale(in matrix, out Vector2D scale);
			CreateScale(scale.X, scale.Y, out result);
		}

		public static bool Equals(in Matrix2D matrix1, in Matrix2D matrix2) =>
			matrix1.A == matrix2.A && matrix1.B == matrix2.B && matrix1.C == matrix2.C && matrix1.D == matrix2.D;

		public bool Equals(Matrix2D other) => Equals(in this, in other);

		public override bool Equals(object obj) => obj is Matrix2D other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(A, B, C, D);
	}
}
