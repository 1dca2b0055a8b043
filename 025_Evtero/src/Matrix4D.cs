/*
 * Provides a 4x4 single-precision matrix for 3D transforms using the row-vector convention.
 * Transform multiplies a point on the left, so translation lives in M41–M43, and Multiply(a, b)
 * yields a matrix that applies a first and then b. Factory methods build translation, scale,
 * rotation, look-at and projection matrices. Callers combine these with Multiply and then apply
 * them with Transform or Rotate. Decompose and DecomposeXYZ read rotation angles back out, and the
 * three-output Decompose splits an affine matrix into scale, quaternion and translation.
 */
using System;
using Evtero.Utils;

namespace Evtero {
	/// <summary>
	/// Sixteen public fields named M{row}{column}. Rows 1–3 carry the linear part and row 4 the
	/// translation, as Transform and CreateTranslation show.
	/// </summary>
	public struct Matrix4D {
		public float M11;
		public float M12;
		public float M13;
		public float M14;
		public float M21;
		public float M22;
		public float M23;
		public float M24;
		public float M31;
		public float M32;
		public float M33;
		public float M34;
		public float M41;
		public float M42;
		public float M43;
		public float M44;

		/// <summary>
		/// Assigning this struct field copies it, so CreateRotationX/Y/Z can start from Identity
		/// and overwrite entries without changing the shared value.
		/// </summary>
		public static readonly Matrix4D Identity = new Matrix4D(
			1f, 0f, 0f, 0f,
			0f, 1f, 0f, 0f,
			0f, 0f, 1f, 0f,
			0f, 0f, 0f, 1f
		);

		/// <summary>
		/// With every entry zero, Transform maps any point to the origin.
		/// </summary>
		public static readonly Matrix4D Zero = new Matrix4D(
			0f, 0f, 0f, 0f,
			0f, 0f, 0f, 0f,
			0f, 0f, 0f, 0f,
			0f, 0f, 0f, 0f
		);

		/// <summary>
		/// Arguments are taken row by row, so the fifth argument is M21 and the thirteenth to
		/// fifteenth form the translation.
		/// </summary>
		public Matrix4D(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24, float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44) {
			M11 = m11;
			M12 = m12;
			M13 = m13;
			M14 = m14;
			M21 = m21;
			M22 = m22;
			M23 = m23;
			M24 = m24;
			M31 = m31;
			M32 = m32;
			M33 = m33;
			M34 = m34;
			M41 = m41;
			M42 = m42;
			M43 = m43;
			M44 = m44;
		}

		/// <summary>
		/// Expands along the first row. The six 2x2 minors of rows 3 and 4 are computed once and
		/// shared by the four 3x3 cofactors. Example: Identity gives det3344 = 1 and the other
		/// minors 0, so the result is m11 * m22 * 1 = 1.
		/// </summary>
		public static float Determinant(in Matrix4D matrix) {
			float m11 = matrix.M11;
			float m12 = matrix.M12;
			float m13 = matrix.M13;
			float m14 = matrix.M14;
			float m21 = matrix.M21;
			float m22 = matrix.M22;
			float m23 = matrix.M23;
			float m24 = matrix.M24;
			float m31 = matrix.M31;
			float m32 = matrix.M32;
			float m33 = matrix.M33;
			float m34 = matrix.M34;
			float m41 = matrix.M41;
			float m42 = matrix.M42;
			float m43 = matrix.M43;
			float m44 = matrix.M44;
			float det3344 = m33 * m44 - m34 * m43;
			float det3244 = m32 * m44 - m34 * m42;
			float det3243 = m32 * m43 - m33 * m42;
			float det3144 = m31 * m44 - m34 * m41;
			float det3143 = m31 * m43 - m33 * m41;
			float det3142 = m31 * m42 - m32 * m41;
			return m11 * (m22 * det3344 - m23 * det3244 + m24 * det3243) - m12 * (m21 * det3344 - m23 * det3144 + m24 * det3143) + m13 * (m21 * det3244 - m22 * det3144 + m24 * det3142) - m14 * (m21 * det3243 - m22 * det3143 + m23 * det3142);
		}

		/// <summary>
		/// Swaps each entry across the diagonal. The off-diagonal inputs are cached before any
		/// write and diagonal entries map to themselves, so passing the same variable as matrix and
		/// result still transposes correctly.
		/// </summary>
		public static void Transpose(in Matrix4D matrix, out Matrix4D result) {
			var m21 = matrix.M21;
			var m31 = matrix.M31;
			var m41 = matrix.M41;
			var m12 = matrix.M12;
			var m32 = matrix.M32;
			var m42 = matrix.M42;
			var m13 = matrix.M13;
			var m23 = matrix.M23;
			var m43 = matrix.M43;
			var m14 = matrix.M14;
			var m24 = matrix.M24;
			var m34 = matrix.M34;
			result.M11 = matrix.M11;
			result.M12 = m21;
			result.M13 = m31;
			result.M14 = m41;
			result.M21 = m12;
			result.M22 = matrix.M22;
			result.M23 = m32;
			result.M24 = m42;
			result.M31 = m13;
			result.M32 = m23;
			result.M33 = matrix.M33;
			result.M34 = m43;
			result.M41 = m14;
			result.M42 = m24;
			result.M43 = m34;
			result.M44 = matrix.M44;
		}

		/// <summary>
		/// Builds the inverse as adjugate divided by determinant. The first row's cofactors give
		/// both the determinant and the first column of the result, and the remaining columns use
		/// 2x2 minors from row pairs 3-4, 2-4 and 2-3. All inputs are copied to locals first, so
		/// result may alias matrix.
		/// </summary>
		public static void Invert(in Matrix4D matrix, out Matrix4D result) {
			var m11 = matrix.M11;
			var m12 = matrix.M12;
			var m13 = matrix.M13;
			var m14 = matrix.M14;
			var m21 = matrix.M21;
			var m22 = matrix.M22;
			var m23 = matrix.M23;
			var m24 = matrix.M24;
			var m31 = matrix.M31;
			var m32 = matrix.M32;
			var m33 = matrix.M33;
			var m34 = matrix.M34;
			var m41 = matrix.M41;
			var m42 = matrix.M42;
			var m43 = matrix.M43;
			var m44 = matrix.M44;

			var det3344 = m33 * m44 - m34 * m43;
			var det3244 = m32 * m44 - m34 * m42;
			var det3243 = m32 * m43 - m33 * m42;
			var det3144 = m31 * m44 - m34 * m41;
			var det3143 = m31 * m43 - m33 * m41;
			var det3142 = m31 * m42 - m32 * m41;
			var cofactor11 = m22 * det3344 - m23 * det3244 + m24 * det3243;
			var cofactor12 = -(m21 * det3344 - m23 * det3144 + m24 * det3143);
			var cofactor13 = m21 * det3244 - m22 * det3144 + m24 * det3142;
			var cofactor14 = -(m21 * det3243 - m22 * det3143 + m23 * det3142);
			// No zero check is made: a singular matrix makes this 1/0, so every entry of the
			// result becomes infinite or NaN. Example: CreateScale(2, 4, 8) gives cofactor11 = 32
			// and determinant 64, so result.M11 = 32/64 = 0.5.
			var inverseDeterminant = 1f / (m11 * cofactor11 + m12 * cofactor12 + m13 * cofactor13 + m14 * cofactor14);
			// Cofactors are written transposed (cofactor12 goes to M21), which turns the cofactor
			// matrix into the adjugate.
			result.M11 = cofactor11 * inverseDeterminant;
			result.M21 = cofactor12 * inverseDeterminant;
			result.M31 = cofactor13 * inverseDeterminant;
			result.M41 = cofactor14 * inverseDeterminant;
			result.M12 = -(m12 * det3344 - m13 * det3244 + m14 * det3243) * inverseDeterminant;
			result.M22 = (m11 * det3344 - m13 * det3144 + m14 * det3143) * inverseDeterminant;
			result.M32 = -(m11 * det3244 - m12 * det3144 + m14 * det3142) * inverseDeterminant;
			result.M42 = (m11 * det3243 - m12 * det3143 + m13 * det3142) * inverseDeterminant;

			// Minors of rows 2 and 4 produce the third column of the inverse.
			var det2344 = m23 * m44 - m24 * m43;
			var det2244 = m22 * m44 - m24 * m42;
			var det2243 = m22 * m43 - m23 * m42;
			var det2144 = m21 * m44 - m24 * m41;
			var det2143 = m21 * m43 - m23 * m41;
			var det2142 = m21 * m42 - m22 * m41;
			result.M13 = (m12 * det2344 - m13 * det2244 + m14 * det2243) * inverseDeterminant;
			result.M23 = -(m11 * det2344 - m13 * det2144 + m14 * det2143) * inverseDeterminant;
			result.M33 = (m11 * det2244 - m12 * det2144 + m14 * det2142) * inverseDeterminant;
			result.M43 = -(m11 * det2243 - m12 * det2143 + m13 * det2142) * inverseDeterminant;


			// Minors of rows 2 and 3 produce the fourth column.
			var det2334 = m23 * m34 - m24 * m33;
			var det2234 = m22 * m34 - m24 * m32;
			var det2233 = m22 * m33 - m23 * m32;
			var det2134 = m21 * m34 - m24 * m31;
			var det2133 = m21 * m33 - m23 * m31;
			var det2132 = m21 * m32 - m22 * m31;
			result.M14 = -(m12 * det2334 - m13 * det2234 + m14 * det2233) * inverseDeterminant;
			result.M24 = (m11 * det2334 - m13 * det2134 + m14 * det2133) * inverseDeterminant;
			result.M34 = -(m11 * det2234 - m12 * det2134 + m14 * det2132) * inverseDeterminant;
			result.M44 = (m11 * det2233 - m12 * det2133 + m13 * det2132) * inverseDeterminant;
		}

		/// <summary>
		/// Overwrites only the first three entries of row 4; rows 1–3 and M44 keep their values.
		/// </summary>
		public static void SetTranslation(in Vector3D vector, ref Matrix4D matrix) {
			matrix.M41 = vector.X;
			matrix.M42 = vector.Y;
			matrix.M43 = vector.Z;
		}

		/// <summary>
		/// Reads the translation that Transform adds to every point.
		/// </summary>
		public static void GetTranslation(in Matrix4D matrix, out Vector3D result) {
			result.X = matrix.M41;
			result.Y = matrix.M42;
			result.Z = matrix.M43;
		}

		/// <summary>
		/// Places the Matrix2D in the upper-left 2x2 block, with A and D on the diagonal, B at M21
		/// and C at M12, and identity everywhere else. Multiply(Expand(m), n) gives the same result
		/// as Multiply2X4(m, n).
		/// </summary>
		public static void Expand(in Matrix2D matrix, out Matrix4D result) {
			result.M11 = matrix.A;
			result.M21 = matrix.B;
			result.M12 = matrix.C;
			result.M22 = matrix.D;
			result.M13 = result.M14 = result.M23 = result.M24 = result.M31 = result.M32 = result.M34 = result.M41 = result.M42 = result.M43 = 0;
			result.M33 = result.M44 = 1;
		}

		/// <summary>
		/// Multiplies the first three entries of rows 1, 2 and 3 by x, y and z and copies the
		/// fourth column and the translation row. When M14, M24 and M34 are zero, this equals
		/// Multiply(CreateScale(x, y, z), matrix), scaling points before the matrix acts. Example:
		/// Identity with (2, 3, 4) gives diagonal 2, 3, 4, 1.
		/// </summary>
		public static void Scale(in Matrix4D matrix, float x, float y, float z, out Matrix4D result) {
			result.M11 = matrix.M11 * x;
			result.M12 = matrix.M12 * x;
			result.M13 = matrix.M13 * x;
			result.M14 = matrix.M14;
			result.M21 = matrix.M21 * y;
			result.M22 = matrix.M22 * y;
			result.M23 = matrix.M23 * y;
			result.M24 = matrix.M24;
			result.M31 = matrix.M31 * z;
			result.M32 = matrix.M32 * z;
			result.M33 = matrix.M33 * z;
			result.M34 = matrix.M34;
			result.M41 = matrix.M41;
			result.M42 = matrix.M42;
			result.M43 = matrix.M43;
			result.M44 = matrix.M44;
		}

		/// <summary>
		/// Identity with position in row 4; Transform of (0, 0, 0) through it returns position
		/// itself.
		/// </summary>
		public static void CreateTranslation(in Vector3D position, out Matrix4D result) {
			result.M11 = 1f;
			result.M12 = 0f;
			result.M13 = 0f;
			result.M14 = 0f;
			result.M21 = 0f;
			result.M22 = 1f;
			result.M23 = 0f;
			result.M24 = 0f;
			result.M31 = 0f;
			result.M32 = 0f;
			result.M33 = 1f;
			result.M34 = 0f;
			result.M41 = position.X;
			result.M42 = position.Y;
			result.M43 = position.Z;
			result.M44 = 1f;
		}

		/// <summary>
		/// Same as the Vector3D overload, with the components passed separately.
		/// </summary>
		public static void CreateTranslation(float x, float y, float z, out Matrix4D result) {
			result.M11 = 1f;
			result.M12 = 0f;
			result.M13 = 0f;
			result.M14 = 0f;
			result.M21 = 0f;
			result.M22 = 1f;
			result.M23 = 0f;
			result.M24 = 0f;
			result.M31 = 0f;
			result.M32 = 0f;
			result.M33 = 1f;
			result.M34 = 0f;
			result.M41 = x;
			result.M42 = y;
			result.M43 = z;
			result.M44 = 1f;
		}

		/// <summary>
		/// Diagonal matrix with M44 = 1, so Transform multiplies each coordinate by its factor and
		/// adds no translation. A zero factor makes the determinant 0.
		/// </summary>
		public static void CreateScale(float xScale, float yScale, float zScale, out Matrix4D result) {
			result.M11 = xScale;
			result.M12 = 0f;
			result.M13 = 0f;
			result.M14 = 0f;
			result.M21 = 0f;
			result.M22 = yScale;
			result.M23 = 0f;
			result.M24 = 0f;
			result.M31 = 0f;
			result.M32 = 0f;
			result.M33 = zScale;
			result.M34 = 0f;
			result.M41 = 0f;
			result.M42 = 0f;
			result.M43 = 0f;
			result.M44 = 1f;
		}

		/// <summary>
		/// Vector3D form of the scale factory; the components go onto the diagonal.
		/// </summary>
		public static void CreateScale(in Vector3D scale, out Matrix4D result) {
			result.M11 = scale.X;
			result.M12 = 0f;
			result.M13 = 0f;
			result.M14 = 0f;
			result.M21 = 0f;
			result.M22 = scale.Y;
			result.M23 = 0f;
			result.M24 = 0f;
			result.M31 = 0f;
			result.M32 = 0f;
			result.M33 = scale.Z;
			result.M34 = 0f;
			result.M41 = 0f;
			result.M42 = 0f;
			result.M43 = 0f;
			result.M44 = 1f;
		}

		/// <summary>
		/// Starts from a copy of Identity and fills the Y-Z block. Example: a quarter turn (cos 0,
		/// sin 1) sends (0, 1, 0) through Transform to (0, 0, 1), since y' = y*M22 + z*M32 and z' =
		/// y*M23 + z*M33.
		/// </summary>
		public static void CreateRotationX(float radians, out Matrix4D result) {
			result = Matrix4D.Identity;
			MathHelper.CosSin(radians, out float cos, out float sin);
			result.M22 = cos;
			result.M23 = sin;
			result.M32 = -sin;
			result.M33 = cos;
		}

		/// <summary>
		/// Fills the X-Z block with the minus sign at M13, mirroring CreateRotationX. A quarter
		/// turn (cos 0, sin 1) therefore sends (0, 0, 1) to (1, 0, 0).
		/// </summary>
		public static void CreateRotationY(float radians, out Matrix4D result) {
			result = Matrix4D.Identity;
			MathHelper.CosSin(radians, out float cos, out float sin);
			result.M11 = cos;
			result.M13 = -sin;
			result.M31 = sin;
			result.M33 = cos;
		}

		/// <summary>
		/// Fills the X-Y block; a quarter turn sends (1, 0, 0) to (0, 1, 0) because M12 holds sin.
		/// </summary>
		public static void CreateRotationZ(float radians, out Matrix4D result) {
			result = Matrix4D.Identity;
			MathHelper.CosSin(radians, out float cos, out float sin);
			result.M11 = cos;
			result.M12 = sin;
			result.M21 = -sin;
			result.M22 = cos;
		}

		/// <summary>
		/// Writes the product Rx * Ry * Rz of the three single-axis factories in closed form, so
		/// with row vectors the X rotation acts first, then Y, then Z. DecomposeXYZ recovers the
		/// angles, starting from M13 = -sin(Y).
		/// </summary>
		public static void CreateFromRotationXYZ(in Vector3D rotation, out Matrix4D result) {
			MathHelper.CosSin(rotation.X, out float cx, out float sx);
			MathHelper.CosSin(rotation.Y, out float cy, out float sy);
			MathHelper.CosSin(rotation.Z, out float cz, out float sz);
			result.M11 = cy * cz;
			result.M12 = cy * sz;
			result.M13 = -sy;
			result.M21 = cz * sx * sy - cx * sz;
			result.M22 = cx * cz + sx * sy * sz;
			result.M23 = cy * sx;
			result.M31 = cx * cz * sy + sx * sz;
			result.M32 = -cz * sx + cx * sy * sz;
			result.M33 = cx * cy;
			result.M41 = result.M42 = result.M43 = result.M14 = result.M24 = result.M34 = 0f;
			result.M44 = 1f;
		}

		/// <summary>
		/// Rotation about an arbitrary axis: the axis outer product times (1 - cos), plus cos on
		/// the diagonal, plus a sin-weighted cross term. The formula holds only for a unit-length
		/// axis, which is not normalized here. For axis (0, 0, 1) it reduces to CreateRotationZ:
		/// M11 = cos, M12 = sin, M21 = -sin, M33 = 1.
		/// </summary>
		public static void CreateFromAxisAngle(in Vector3D axis, float angle, out Matrix4D result) {
			MathHelper.CosSin(angle, out float cos, out float sin);
			var axisX = axis.X;
			var axisY = axis.Y;
			var axisZ = axis.Z;
			var xx = axisX * axisX;
			var yy = axisY * axisY;
			var zz = axisZ * axisZ;
			var xy = axisX * axisY;
			var xz = axisX * axisZ;
			var yz = axisY * axisZ;
			result.M11 = xx + cos * (1.0f - xx);
			result.M12 = xy - cos * xy + sin * axisZ;
			result.M13 = xz - cos * xz - sin * axisY;
			result.M14 = 0.0f;
			result.M21 = xy - cos * xy - sin * axisZ;
			result.M22 = yy + cos * (1.0f - yy);
			result.M23 = yz - cos * yz + sin * axisX;
			result.M24 = 0.0f;
			result.M31 = xz - cos * xz + sin * axisY;
			result.M32 = yz - cos * yz - sin * axisX;
			result.M33 = zz + cos * (1.0f - zz);
			result.M34 = 0.0f;
			result.M41 = 0.0f;
			result.M42 = 0.0f;
			result.M43 = 0.0f;
			result.M44 = 1.0f;
		}

		/// <summary>
		/// Expands a quaternion into a rotation from pairwise products of its components; the block
		/// is a pure rotation only for a unit quaternion. (0, 0, 0, 1) gives Identity. A Z rotation
		/// (0, 0, s, c), with s = sin(θ/2) and c = cos(θ/2), gives M12 = 2sc = sin θ and M11 = 1 -
		/// 2s² = cos θ, matching CreateRotationZ.
		/// </summary>
		public static void CreateFromQuaternion(in Quaternion quaternion, out Matrix4D result) {
			var quaternionX = quaternion.X;
			var quaternionY = quaternion.Y;
			var quaternionZ = quaternion.Z;
			var quaternionW = quaternion.W;
			var xx = quaternionX * quaternionX;
			var yy = quaternionY * quaternionY;
			var zz = quaternionZ * quaternionZ;
			var xy = quaternionX * quaternionY;
			var zw = quaternionZ * quaternionW;
			var zx = quaternionZ * quaternionX;
			var yw = quaternionY * quaternionW;
			var yz = quaternionY * quaternionZ;
			var xw = quaternionX * quaternionW;
			result.M11 = 1.0f - 2.0f * (yy + zz);
			result.M12 = 2.0f * (xy + zw);
			result.M13 = 2.0f * (zx - yw);
			result.M14 = 0.0f;
			result.M21 = 2.0f * (xy - zw);
			result.M22 = 1.0f - 2.0f * (zz + xx);
			result.M23 = 2.0f * (yz + xw);
			result.M24 = 0.0f;
			result.M31 = 2.0f * (zx + yw);
			result.M32 = 2.0f * (yz - xw);
			result.M33 = 1.0f - 2.0f * (yy + xx);
			result.M34 = 0.0f;
			result.M41 = 0.0f;
			result.M42 = 0.0f;
			result.M43 = 0.0f;
			result.M44 = 1.0f;
		}

		/// <summary>
		/// Inverts Multiply(Multiply(CreateRotationZ(roll), CreateRotationX(pitch)),
		/// CreateRotationY(yaw)). In that product M32 = -sin(pitch), M12 and M22 hold cos(pitch)
		/// times sin and cos of roll, and M31 and M33 hold cos(pitch) times sin and cos of yaw.
		/// </summary>
		public static void Decompose(in Matrix4D matrix, out float yaw, out float pitch, out float roll) {
			var cosYaw = matrix.M32;
			// Clamping keeps float drift past ±1 from making Math.Asin return NaN.
			cosYaw = MathHelper.Clamp(cosYaw, -1, 1);
			pitch = (float)Math.Asin(-cosYaw);
			// When cos(pitch) is near zero, the roll and yaw terms vanish and only their
			// combination can be read. Yaw is therefore fixed at 0, and roll is taken from M21 and
			// M11, which with yaw 0 hold -sin(roll) and cos(roll).
			if (Math.Cos(pitch) > 0.00001f) {
				roll = (float)Math.Atan2(matrix.M12, matrix.M22);
				yaw = (float)Math.Atan2(matrix.M31, matrix.M33);
			}
			else {
				roll = (float)Math.Atan2(-matrix.M21, matrix.M11);
				yaw = 0f;
			}
		}

		/// <summary>
		/// Inverse of CreateFromRotationXYZ. rotation.Y comes from M13 = -sin(Y), Z from M12 and
		/// M11 (cos Y times sin and cos of Z), and X from M23 and M33 (cos Y times sin and cos of
		/// X).
		/// </summary>
		public static void DecomposeXYZ(in Matrix4D matrix, out Vector3D rotation) {
			var cosYaw = matrix.M13;
			cosYaw = MathHelper.Clamp(cosYaw, -1, 1);
			rotation.Y = (float)Math.Asin(-cosYaw);
			// Below 0.00001 the Y angle is at ±90 degrees and X and Z can no longer be separated,
			// so X is set to 0 and Z alone is read from M21 = -sin Z and M22 = cos Z.
			if (Math.Cos(rotation.Y) > 0.00001f) {
				rotation.Z = (float)Math.Atan2(matrix.M12, matrix.M11);
				rotation.X = (float)Math.Atan2(matrix.M23, matrix.M33);
			}
			else {
				rotation.Z = (float)Math.Atan2(-matrix.M21, matrix.M22);
				rotation.X = 0f;
			}
		}

		/// <summary>
		/// Splits an affine matrix into scale, rotation and translation, and returns false when any
		/// axis row has zero length. Example: Multiply(CreateScale(2, 3, 4), CreateTranslation(5,
		/// 0, 0)) gives scale (2, 3, 4), rotation from an identity 3x3 block, and translation (5,
		/// 0, 0).
		/// </summary>
		public static bool Decompose(in Matrix4D matrix, out Vector3D scale, out Quaternion rotation, out Vector3D translation) {
			translation.X = matrix.M41;
			translation.Y = matrix.M42;
			translation.Z = matrix.M43;
			// Only the sign of the determinant is kept. A mirrored matrix negates all three scale
			// components, and dividing all three rows by those negated values gives the rotation
			// block a positive determinant.
			var det = Determinant(matrix) < 0f ? -1 : 1;
			scale.X = det * (float)Math.Sqrt((matrix.M11 * matrix.M11) + (matrix.M12 * matrix.M12) + (matrix.M13 * matrix.M13));
			scale.Y = det * (float)Math.Sqrt((matrix.M21 * matrix.M21) + (matrix.M22 * matrix.M22) + (matrix.M23 * matrix.M23));
			scale.Z = det * (float)Math.Sqrt((matrix.M31 * matrix.M31) + (matrix.M32 * matrix.M32) + (matrix.M33 * matrix.M33));
			// Only an exact zero triggers this path; rotation falls back to Quaternion.Identity,
			// while scale and translation still hold the measured values.
			if (scale.X == 0.0 || scale.Y == 0.0 || scale.Z == 0.0) {
				rotation = Quaternion.Identity;
				return false;
			}
			var inverseScaleX = 1f / scale.X;
			var inverseScaleY = 1f / scale.Y;
			var inverseScaleZ = 1f / scale.Z;
			// Rows 1–3 are each divided by their length, making the block orthonormal for a matrix
			// without shear, and Quaternion.CreateFromRotationMatrix then converts it.
			Matrix4D rotationMatrix;
			rotationMatrix.M11 = matrix.M11 * inverseScaleX;
			rotationMatrix.M12 = matrix.M12 * inverseScaleX;
			rotationMatrix.M13 = matrix.M13 * inverseScaleX;
			rotationMatrix.M14 = 0.0f;
			rotationMatrix.M21 = matrix.M21 * inverseScaleY;
			rotationMatrix.M22 = matrix.M22 * inverseScaleY;
			rotationMatrix.M23 = matrix.M23 * inverseScaleY;
			rotationMatrix.M24 = 0.0f;
			rotationMatrix.M31 = matrix.M31 * inverseScaleZ;
			rotationMatrix.M32 = matrix.M32 * inverseScaleZ;
			rotationMatrix.M33 = matrix.M33 * inverseScaleZ;
			rotationMatrix.M34 = 0.0f;
			rotationMatrix.M41 = 0.0f;
			rotationMatrix.M42 = 0.0f;
			rotationMatrix.M43 = 0.0f;
			rotationMatrix.M44 = 1f;
			Quaternion.CreateFromRotationMatrix(in rotationMatrix, out rotation);
			return true;
		}

		/// <summary>
		/// 2D orthographic projection mapping left..right and bottom..top to -1..1; M33 is 0, so
		/// every z becomes 0. Example: left 0 and right 800 give M11 = 0.0025 and M41 = -1, so x =
		/// 800 maps to 1 and x = 0 to -1. Equal bounds divide by zero.
		/// </summary>
		public static void CreateOrthogonal(float left, float right, float bottom, float top, out Matrix4D res) {
			res.M11 = 2 / (right - left);
			res.M12 = res.M13 = res.M14 = res.M21 = 0;
			res.M22 = 2 / (top - bottom);
			res.M23 = res.M24 = res.M31 = res.M32 = res.M33 = res.M34 = 0;
			res.M41 = (right + left) / (left - right);
			res.M42 = (top + bottom) / (bottom - top);
			res.M43 = 0;
			res.M44 = 1;
		}

		/// <summary>
		/// Adds depth: z' = (z + near) / (near - far), so z = -near maps to 0 and z = -far to 1.
		/// Example: near 1 and far 101 give M33 = M43 = -0.01, and z = -101 yields 1.01 - 0.01 = 1.
		/// </summary>
		public static void CreateOrthogonal(float left, float right, float bottom, float top, float near, float far, out Matrix4D res) {
			var depth_range_inverse = near - far;
			res.M11 = 2 / (right - left);
			res.M12 = res.M13 = res.M14 = res.M21 = 0;
			res.M22 = 2 / (top - bottom);
			res.M23 = res.M24 = res.M31 = res.M32 = 0;
			res.M33 = 1 / (depth_range_inverse);
			res.M34 = 0;
			res.M41 = (right + left) / (left - right);
			res.M42 = (top + bottom) / (bottom - top);
			res.M43 = near / depth_range_inverse;
			res.M44 = 1;
		}

		/// <summary>
		/// Off-center perspective frustum. M34 = -1 makes w' = -z, and M31 and M32 shift x and y in
		/// proportion to z when the frustum is asymmetric. Example: near 1 and far 100 give M33 =
		/// M43 ≈ -1.0101. Then z = -1 gives z' = 0 with w = 1, and z = -100 gives z' = 100 with w =
		/// 100, so depth runs 0..1 after dividing by w.
		/// </summary>
		public static void CreatePerspective(float left, float right, float bottom, float top, float near, float far, out Matrix4D res) {
			var vertical_range = (top - bottom);
			var horizontal_range = (right - left);
			var depth_range_inverse = (near - far);
			res.M11 = 2 * near / horizontal_range;
			res.M12 = res.M13 = res.M14 = res.M21 = 0;
			res.M22 = 2 * near / vertical_range;
			res.M23 = res.M24 = 0;
			res.M31 = (left + right) / horizontal_range;
			res.M32 = (top + bottom) / vertical_range;
			res.M33 = far / depth_range_inverse;
			res.M34 = -1;
			res.M41 = res.M42 = 0;
			res.M43 = near * far / depth_range_inverse;
			res.M44 = 0;
		}

		/// <summary>
		/// Symmetric perspective from a vertical field of view in radians, with y = 1/tan(fov/2)
		/// and x = y/aspectRatio. Example: fov π/2 and aspect 2 give y = 1 and x = 0.5. M22 holds
		/// -y, so vertical output is negated relative to CreatePerspective, while depth uses the
		/// same 0..1 mapping.
		/// </summary>
		public static void CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float near, float far, out Matrix4D result) {
			var tan = 1.0f / (float)Math.Tan(fieldOfView * 0.5f);
			var y = tan;
			var x = y / aspectRatio;
			var depth_range_inverse = (near - far);
			result.M11 = x;
			result.M12 = result.M13 = result.M14 = 0f;
			result.M22 = -y;
			result.M21 = result.M23 = result.M24 = 0f;
			result.M31 = result.M32 = 0f;
			result.M33 = far / (depth_range_inverse);
			result.M34 = -1f;
			result.M41 = result.M42 = result.M44 = 0f;
			result.M43 = near * far / (depth_range_inverse);
		}

		/// <summary>
		/// By-value overload that forwards to the in/out version below.
		/// </summary>
		public static Matrix4D CreateLookAt(Vector3D cameraPosition, Vector3D cameraTarget, Vector3D cameraUpVector) {
			CreateLookAt(in cameraPosition, in cameraTarget, in cameraUpVector, out Matrix4D result);
			return result;
		}

		/// <summary>
		/// Treats position as a row vector with w = 1: each output is a dot product with a column
		/// plus the matching row-4 entry. Column 4 is ignored, so no perspective divide is done.
		/// Example: CreateTranslation(1, 2, 3) moves (0, 0, 0) to (1, 2, 3).
		/// </summary>
		public static void Transform(in Vector3D position, in Matrix4D matrix, out Vector3D result) {
			var x = position.X * matrix.M11 + position.Y * matrix.M21 + position.Z * matrix.M31 + matrix.M41;
			var y = (position.X * matrix.M12 + position.Y * matrix.M22 + position.Z * matrix.M32) + matrix.M42;
			var z = (position.X * matrix.M13 + position.Y * matrix.M23 + position.Z * matrix.M33) + matrix.M43;
			result.X = x;
			result.Y = y;
			result.Z = z;
		}

		/// <summary>
		/// Transform without row 4, for directions that must not be translated; a translation of
		/// (1, 2, 3) leaves (1, 0, 0) unchanged.
		/// </summary>
		public static void Rotate(in Vector3D position, in Matrix4D matrix, out Vector3D result) {
			var x = position.X * matrix.M11 + position.Y * matrix.M21 + position.Z * matrix.M31;
			var y = position.X * matrix.M12 + position.Y * matrix.M22 + position.Z * matrix.M32;
			var z = position.X * matrix.M13 + position.Y * matrix.M23 + position.Z * matrix.M33;
			result.X = x;
			result.Y = y;
			result.Z = z;
		}

		/// <summary>
		/// Builds a view matrix. axisz points from the target back to the camera, so the view looks
		/// down -Z. The three axes go into the columns, so Transform projects a world point onto
		/// each axis. Row 4 subtracts the camera's projection on each axis, so cameraPosition
		/// transforms to the origin.
		/// </summary>
		public static void CreateLookAt(in Vector3D cameraPosition, in Vector3D cameraTarget, in Vector3D cameraUpVector, out Matrix4D result) {
			Vector3D.Subtract(in cameraPosition, in cameraTarget, out var axisz);
			Vector3D.Normalize(in axisz, out axisz);
			// A cameraUpVector parallel to the line of sight makes this cross product zero,
			// leaving no x axis to normalize.
			Vector3D.Cross(in cameraUpVector, in axisz, out var axisx);
			Vector3D.Normalize(in axisx, out axisx);
			// axisx and axisz are perpendicular unit vectors, so this cross product already has
			// unit length and is not normalized again.
			Vector3D.Cross(in axisx, in axisz, out var axisy);
			result.M11 = axisx.X;
			result.M12 = axisy.X;
			result.M13 = axisz.X;
			result.M14 = 0f;
			result.M21 = axisx.Y;
			result.M22 = axisy.Y;
			result.M23 = axisz.Y;
			result.M24 = 0f;
			result.M31 = axisx.Z;
			result.M32 = axisy.Z;
			result.M33 = axisz.Z;
			result.M34 = 0f;
			result.M41 = -Vector3D.Dot(in axisx, in cameraPosition);
			result.M42 = -Vector3D.Dot(in axisy, in cameraPosition);
			result.M43 = -Vector3D.Dot(in axisz, in cameraPosition);
			result.M44 = 1f;
		}

		/// <summary>
		/// Affine product that treats both inputs as having a fourth column of (0, 0, 0, 1). Their
		/// M14–M44 are ignored and the result's fourth column is forced to that value. It equals
		/// Multiply when both inputs already have that column.
		/// </summary>
		public static void Multiply4X3(in Matrix4D matrix1, in Matrix4D matrix2, out Matrix4D result) {
			float mx1 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M21 + matrix1.M13 * matrix2.M31;
			float mx2 = matrix1.M11 * matrix2.M12 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M32;
			float mx3 = matrix1.M11 * matrix2.M13 + matrix1.M12 * matrix2.M23 + matrix1.M13 * matrix2.M33;
			float my1 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M21 + matrix1.M23 * matrix2.M31;
			float my2 = matrix1.M21 * matrix2.M12 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M32;
			float my3 = matrix1.M21 * matrix2.M13 + matrix1.M22 * matrix2.M23 + matrix1.M23 * matrix2.M33;
			float mz1 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M21 + matrix1.M33 * matrix2.M31;
			float mz2 = matrix1.M31 * matrix2.M12 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M32;
			float mz3 = matrix1.M31 * matrix2.M13 + matrix1.M32 * matrix2.M23 + matrix1.M33 * matrix2.M33;
			// Translation row: matrix1's translation passes through matrix2's linear part, then
			// matrix2's translation is added.
			float mw1 = matrix1.M41 * matrix2.M11 + matrix1.M42 * matrix2.M21 + matrix1.M43 * matrix2.M31 + matrix2.M41;
			float mw2 = matrix1.M41 * matrix2.M12 + matrix1.M42 * matrix2.M22 + matrix1.M43 * matrix2.M32 + matrix2.M42;
			float mw3 = matrix1.M41 * matrix2.M13 + matrix1.M42 * matrix2.M23 + matrix1.M43 * matrix2.M33 + matrix2.M43;

			result.M11 = mx1;
			result.M12 = mx2;
			result.M13 = mx3;
			result.M21 = my1;
			result.M22 = my2;
			result.M23 = my3;
			result.M31 = mz1;
			result.M32 = mz2;
			result.M33 = mz3;
			result.M41 = mw1;
			result.M42 = mw2;
			result.M43 = mw3;

			result.M14 = result.M24 = result.M34 = 0.0f;
			result.M44 = 1.0f;
		}

		/// <summary>
		/// Full 4x4 product: row i of matrix1 times column j of matrix2 goes into Mij. Under the
		/// row-vector convention the result applies matrix1 first, then matrix2, so Multiply(scale,
		/// translation) scales about the origin before moving.
		/// </summary>
		public static void Multiply(in Matrix4D matrix1, in Matrix4D matrix2, out Matrix4D result) {
			float mx1 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M21 + matrix1.M13 * matrix2.M31 + matrix1.M14 * matrix2.M41;
			float mx2 = matrix1.M11 * matrix2.M12 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M32 + matrix1.M14 * matrix2.M42;
			float mx3 = matrix1.M11 * matrix2.M13 + matrix1.M12 * matrix2.M23 + matrix1.M13 * matrix2.M33 + matrix1.M14 * matrix2.M43;
			float mx4 = matrix1.M11 * matrix2.M14 + matrix1.M12 * matrix2.M24 + matrix1.M13 * matrix2.M34 + matrix1.M14 * matrix2.M44;
			float my1 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M21 + matrix1.M23 * matrix2.M31 + matrix1.M24 * matrix2.M41;
			float my2 = matrix1.M21 * matrix2.M12 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M32 + matrix1.M24 * matrix2.M42;
			float my3 = matrix1.M21 * matrix2.M13 + matrix1.M22 * matrix2.M23 + matrix1.M23 * matrix2.M33 + matrix1.M24 * matrix2.M43;
			float my4 = matrix1.M21 * matrix2.M14 + matrix1.M22 * matrix2.M24 + matrix1.M23 * matrix2.M34 + matrix1.M24 * matrix2.M44;
			float mz1 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M21 + matrix1.M33 * matrix2.M31 + matrix1.M34 * matrix2.M41;
			float mz2 = matrix1.M31 * matrix2.M12 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M32 + matrix1.M34 * matrix2.M42;
			float mz3 = matrix1.M31 * matrix2.M13 + matrix1.M32 * matrix2.M23 + matrix1.M33 * matrix2.M33 + matrix1.M34 * matrix2.M43;
			float mz4 = matrix1.M31 * matrix2.M14 + matrix1.M32 * matrix2.M24 + matrix1.M33 * matrix2.M34 + matrix1.M34 * matrix2.M44;
			float mw1 = matrix1.M41 * matrix2.M11 + matrix1.M42 * matrix2.M21 + matrix1.M43 * matrix2.M31 + matrix1.M44 * matrix2.M41;
			float mw2 = matrix1.M41 * matrix2.M12 + matrix1.M42 * matrix2.M22 + matrix1.M43 * matrix2.M32 + matrix1.M44 * matrix2.M42;
			float mw3 = matrix1.M41 * matrix2.M13 + matrix1.M42 * matrix2.M23 + matrix1.M43 * matrix2.M33 + matrix1.M44 * matrix2.M43;
			float mw4 = matrix1.M41 * matrix2.M14 + matrix1.M42 * matrix2.M24 + matrix1.M43 * matrix2.M34 + matrix1.M44 * matrix2.M44;

			// All sixteen sums are computed before any write, so result may be the same variable
			// as either input.
			result.M11 = mx1;
			result.M12 = mx2;
			result.M13 = mx3;
			result.M14 = mx4;
			result.M21 = my1;
			result.M22 = my2;
			result.M23 = my3;
			result.M24 = my4;
			result.M31 = mz1;
			result.M32 = mz2;
			result.M33 = mz3;
			result.M34 = mz4;
			result.M41 = mw1;
			result.M42 = mw2;
			result.M43 = mw3;
			result.M44 = mw4;
		}

		/// <summary>
		/// Equals Multiply(Expand(matrix1), matrix2). Rows 1 and 2 mix matrix2's first two rows,
		/// weighted by A, C and by B, D, and rows 3 and 4 are copied. The writes touch only rows 1
		/// and 2, so an aliased result still holds the original rows 3 and 4 when they are copied.
		/// </summary>
		public static void Multiply2X4(in Matrix2D matrix1, in Matrix4D matrix2, out Matrix4D result) {
			float mx1 = matrix1.A * matrix2.M11 + matrix1.C * matrix2.M21;
			float mx2 = matrix1.A * matrix2.M12 + matrix1.C * matrix2.M22;
			float mx3 = matrix1.A * matrix2.M13 + matrix1.C * matrix2.M23;
			float mx4 = matrix1.A * matrix2.M14 + matrix1.C * matrix2.M24;
			float my1 = matrix1.B * matrix2.M11 + matrix1.D * matrix2.M21;
			float my2 = matrix1.B * matrix2.M12 + matrix1.D * matrix2.M22;
			float my3 = matrix1.B * matrix2.M13 + matrix1.D * matrix2.M23;
			float my4 = matrix1.B * matrix2.M14 + matrix1.D * matrix2.M24;
			result.M11 = mx1;
			result.M12 = mx2;
			result.M13 = mx3;
			result.M14 = mx4;
			result.M21 = my1;
			result.M22 = my2;
			result.M23 = my3;
			result.M24 = my4;
			result.M31 = matrix2.M31;
			result.M32 = matrix2.M32;
			result.M33 = matrix2.M33;
			result.M34 = matrix2.M34;
			result.M41 = matrix2.M41;
			result.M42 = matrix2.M42;
			result.M43 = matrix2.M43;
			result.M44 = matrix2.M44;
		}
	}
}
