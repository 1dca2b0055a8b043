/*
 * Maps points through a 2D transform that turns about an origin and then moves to a position, and
 * back. The forward step subtracts Origin, multiplies by the matrix and adds Position. The inverse
 * methods undo these steps in reverse order with the inverted matrix, and the Try form checks the
 * determinant first.
 */
using System;

namespace Evtero {
	/// <summary>
	/// A placed 2D transform: a point p maps to Transform * (p - Origin) + Position, as
	/// TransformModel composes world transforms.
	/// </summary>
	public struct TransformOrigin2D {
		public Vector2D Position;
		public Vector2D Origin;
		public Matrix2D Transform;

		/// <summary>
		/// Only the matrix is set, so Position and Origin stay zero and every point maps to itself.
		/// </summary>
		public static readonly TransformOrigin2D Identity = new TransformOrigin2D { Transform = Matrix2D.Identity };

		/// <summary>
		/// Example: Position (10, 0), Origin (2, 0) and a matrix that scales by 2 send (3, 0) to (3
		/// - 2) * 2 + 10 = (12, 0).
		/// </summary>
		public static void TransformVector(in TransformOrigin2D transform, in Vector2D vector, out Vector2D result) {
			Vector2D.Subtract(in vector, in transform.Origin, out var local);
			Matrix2D.Multiply(in transform.Transform, in local, out local);
			Vector2D.Add(in local, in transform.Position, out result);
		}

		/// <summary>
		/// Undoes TransformVector step by step; with the example above, (12, 0) goes to (12 - 10) /
		/// 2 + 2 = (3, 0).
		/// </summary>
		public static void InvertTransformVector(in TransformOrigin2D transform, in Vector2D vector, out Vector2D result) {
			Vector2D.Subtract(in vector, in transform.Position, out var local);
			Matrix2D.Invert(in transform.Transform, out var inverse);
			Matrix2D.Multiply(in inverse, in local, out local);
			Vector2D.Add(in local, in transform.Origin, out result);
		}

		/// <summary>
		/// False, with the vector unchanged, when the transform has no inverse.
		/// </summary>
		public static bool TryInvertTransformVector(in TransformOrigin2D transform, in Vector2D vector, out Vector2D result) {
			float determinant = Matrix2D.Determinant(in transform.Transform);
			// A NaN determinant does not compare equal to zero, so it needs its own test.
			if (determinant == 0f || float.IsNaN(determinant)) {
				result = vector;
				return false;
			}
			Vector2D.Subtract(in vector, in transform.Position, out var local);
			// Passes along the determinant already computed above.
			Matrix2D.Invert(determinant, in transform.Transform, out var inverse);
			Matrix2D.Multiply(in inverse, in local, out local);
			Vector2D.Add(in local, in transform.Origin, out result);
			return true;
		}

		public static TransformOrigin2D LinearInterpolation(TransformOrigin2D value1, TransformOrigin2D value2, float amount) {
			LinearInterpolation(in value1, in value2, amount, out var result);
			return result;
		}

		/// <summary>
		/// Mixes position, origin and each matrix entry on its own; amount 0 gives value1, 1 gives value2.
		/// </summary>
		public static void LinearInterpolation(in TransformOrigin2D value1, in TransformOrigin2D value2, float amount, out TransformOrigin2D result) {
			Vector2D.Mix(in value1.Position, in value2.Position, amount, out result.Position);
			Vector2D.Mix(in value1.Origin, in value2.Origin, amount, out result.Origin);
			// Because each entry is blended on its own, the identity and a half turn (both
			// diagonal entries -1) meet at the zero matrix when amount is 0.5.
			result.Transform.A = value1.Transform.A + (value2.Transform.A - value1.Transform.A) * amount;
			result.Transform.B = value1.Transform.B + (value2.Transform.B - value1.Transform.B) * amount;
			result.Transform.C = value1.Transform.C + (value2.Transform.C - value1.Transform.C) * amount;
			result.Transform.D = value1.Transform.D + (value2.Transform.D - value1.Transform.D) * amount;
		}
	}
}
