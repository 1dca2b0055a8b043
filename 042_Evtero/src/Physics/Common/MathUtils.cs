/*
 * Supplies the 2D vector, rotation and small-matrix arithmetic the physics code shares. The static
 * helpers take Vector2D, Rotation2D and Transform2D values and return new values, except
 * Normalize, which rescales its argument in place. Mat22 and Mat33 store their columns as ex, ey
 * and ez. Their inverses and solvers use determinants and Cramer's rule. When a determinant is
 * exactly zero they give zeros instead of infinities.
 */
namespace Evtero.Physics.Common
{
	/// <summary>
	/// The 2D cross products and small matrices the solvers use.
	/// </summary>
	internal static class MathUtils
	{
		/// <summary>
		/// The z part of the 3D cross product, a signed area: Cross((1,0),(0,1)) is 1, and swapping
		/// the arguments gives -1.
		/// </summary>
		public static float Cross(Vector2D a, Vector2D b) { return a.X * b.Y - a.Y * b.X; }

		/// <summary> Vector cross scalar: (s * a.Y, -s * a.X). </summary>
		public static Vector2D Cross(Vector2D a, float s) { return new Vector2D(s * a.Y, -s * a.X); }

		/// <summary> Scalar cross vector: (-s * a.Y, s * a.X). </summary>
		public static Vector2D Cross(float s, Vector2D a) { return new Vector2D(-s * a.Y, s * a.X); }

		public static float Dot(Vector2D a, Vector2D b) { return a.X * b.X + a.Y * b.Y; }

		/// <summary>
		/// Rotates v by the angle whose cosine and sine are q.C and q.S. For a quarter turn (C 0, S
		/// 1), (1,0) becomes (0,1).
		/// </summary>
		public static Vector2D Mul(Rotation2D q, Vector2D v) { return new Vector2D(q.C * v.X - q.S * v.Y, q.S * v.X + q.C * v.Y); }

		/// <summary>
		/// Applies the transpose of the rotation, which undoes Mul: with the quarter turn, (0,1)
		/// goes back to (1,0).
		/// </summary>
		public static Vector2D MulT(Rotation2D q, Vector2D v) { return new Vector2D(q.C * v.X + q.S * v.Y, -q.S * v.X + q.C * v.Y); }

		public static Vector2D Mul(Transform2D t, Vector2D v) { return Transform2D.Multiply(ref t, ref v); }

		public static Vector2D MulT(Transform2D t, Vector2D v) { return Transform2D.MultiplyT(ref t, ref v); }

		public static Vector2D Min(Vector2D a, Vector2D b) { return new Vector2D(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y)); }

		public static Vector2D Max(Vector2D a, Vector2D b) { return new Vector2D(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y)); }

		public static float Clamp(float a, float low, float high) { return a < low ? low : (a > high ? high : a); }

		/// <summary> Scales v to length one and gives its old length; a near-zero vector stays as it is. </summary>
		public static float Normalize(ref Vector2D v)
		{
			float length = v.Length();
			// Lengths below Epsilon count as zero so the division below cannot blow up.
			if (length < Settings.Epsilon)
			{
				return 0.0f;
			}
			float inv = 1.0f / length;
			v.X *= inv;
			v.Y *= inv;
			return length;
		}

		public static bool IsValid(float x) { return !float.IsNaN(x) && !float.IsInfinity(x); }
	}

	/// <summary> A 2x2 matrix stored by columns. </summary>
	internal struct Mat22
	{
		public Vector2D ex, ey;

		public Mat22 GetInverse()
		{
			float a = ex.X, b = ey.X, c = ex.Y, d = ey.Y;
			// A zero determinant leaves det at zero, so the result is the zero matrix. Example:
			// columns (2,0) and (0,4) give det 8 and an inverse with columns (0.5,0) and (0,0.25).
			float det = a * d - b * c;
			if (det != 0.0f)
			{
				det = 1.0f / det;
			}
			Mat22 result;
			result.ex = new Vector2D(det * d, -det * c);
			result.ey = new Vector2D(-det * b, det * a);
			return result;
		}

		/// <summary> Solves A * x = b; a singular matrix gives zero. </summary>
		public Vector2D Solve(Vector2D b)
		{
			float a11 = ex.X, a12 = ey.X, a21 = ex.Y, a22 = ey.Y;
			// Cramer's rule without building the inverse. A singular matrix keeps det at zero, and
			// the answer is (0,0).
			float det = a11 * a22 - a12 * a21;
			if (det != 0.0f)
			{
				det = 1.0f / det;
			}
			return new Vector2D(det * (a22 * b.X - a12 * b.Y), det * (a11 * b.Y - a21 * b.X));
		}

		public static Vector2D Mul(Mat22 a, Vector2D v) { return new Vector2D(a.ex.X * v.X + a.ey.X * v.Y, a.ex.Y * v.X + a.ey.Y * v.Y); }
	}

	/// <summary> A 3x3 matrix stored by columns. </summary>
	internal struct Mat33
	{
		public Vector3D ex, ey, ez;

		private static float Dot(Vector3D a, Vector3D b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

		private static Vector3D Cross(Vector3D a, Vector3D b)
		{
			return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public Vector3D Solve33(Vector3D b)
		{
			// The scalar triple product ex·(ey×ez) is the determinant. Each component below
			// replaces one column with b and divides by it.
			float det = Dot(ex, Cross(ey, ez));
			if (det != 0.0f)
			{
				det = 1.0f / det;
			}
			return new Vector3D(det * Dot(b, Cross(ey, ez)), det * Dot(ex, Cross(b, ez)), det * Dot(ex, Cross(ey, b)));
		}

		/// <summary> Solves the upper 2x2 block only. </summary>
		public Vector2D Solve22(Vector2D b)
		{
			float a11 = ex.X, a12 = ey.X, a21 = ex.Y, a22 = ey.Y;
			float det = a11 * a22 - a12 * a21;
			if (det != 0.0f)
			{
				det = 1.0f / det;
			}
			return new Vector2D(det * (a22 * b.X - a12 * b.Y), det * (a11 * b.Y - a21 * b.X));
		}

		public Mat33 GetInverse22()
		{
			// Only the upper 2x2 block is inverted; the third row and column of the result stay
			// zero.
			float a = ex.X, b = ey.X, c = ex.Y, d = ey.Y;
			float det = a * d - b * c;
			if (det != 0.0f)
			{
				det = 1.0f / det;
			}
			Mat33 m = default(Mat33);
			m.ex = new Vector3D(det * d, -det * c, 0.0f);
			m.ey = new Vector3D(-det * b, det * a, 0.0f);
			m.ez = new Vector3D(0.0f, 0.0f, 0.0f);
			return m;
		}

		public Mat33 GetSymInverse33()
		{
			float det = Dot(ex, Cross(ey, ez));
			if (det != 0.0f)
			{
				det = 1.0f / det;
			}
			// Only the upper triangle is read, so the matrix is taken to be symmetric. The lower
			// entries of the result are copied from the upper ones.
			float a11 = ex.X, a12 = ey.X, a13 = ez.X;
			float a22 = ey.Y, a23 = ez.Y;
			float a33 = ez.Z;
			Mat33 m = default(Mat33);
			m.ex = new Vector3D(det * (a22 * a33 - a23 * a23), det * (a13 * a23 - a12 * a33), det * (a12 * a23 - a13 * a22));
			m.ey = new Vector3D(m.ex.Y, det * (a11 * a33 - a13 * a13), det * (a13 * a12 - a11 * a23));
			m.ez = new Vector3D(m.ex.Z, m.ey.Z, det * (a11 * a22 - a12 * a12));
			return m;
		}

		public static Vector3D Mul(Mat33 a, Vector3D v)
		{
			return new Vector3D(
				v.X * a.ex.X + v.Y * a.ey.X + v.Z * a.ez.X,
				v.X * a.ex.Y + v.Y * a.ey.Y + v.Z * a.ez.Y,
				v.X * a.ex.Z + v.Y * a.ey.Z + v.Z * a.ez.Z);
		}

		public static Vector2D Mul22(Mat33 a, Vector2D v)
		{
			return new Vector2D(a.ex.X * v.X + a.ey.X * v.Y, a.ex.Y * v.X + a.ey.Y * v.Y);
		}
	}
}
