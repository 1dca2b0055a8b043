/*
 * Stores a 2D rotation as its S and C components and uses them to combine rotations and to rotate
 * vectors. The angle is recovered with Atan2(S, C). Every static method computes one component
 * into a local before writing the result, so passing the same variable as input and result still
 * gives the right answer.
 */
using Evtero.Utils;

namespace Evtero.Physics.Common
{
    public struct Rotation2D
    {
        public static readonly Rotation2D Identity = new Rotation2D(0.0f);

        public float S;
        public float C;

        public Rotation2D(float angle)
        {
            MathHelper.CosSin(angle, out C, out S);
        }

        public void Set(float angle)
        {
            MathHelper.CosSin(angle, out C, out S);
        }

        public float GetAngle()
        {
            return (float)System.Math.Atan2(S, C);
        }

        /// <summary>
        /// With C = 0 and S = 1, the x axis is (0, 1) and the y axis is (-1, 0).
        /// </summary>
        public Vector2D GetXAxis()
        {
            return new Vector2D(C, S);
        }

        public Vector2D GetYAxis()
        {
            return new Vector2D(-S, C);
        }

        /// <summary>
        /// Adds the two angles. Two quarter turns (S = 1, C = 0) give S = 0, C = -1.
        /// </summary>
        public static void Multiply(ref Rotation2D q, ref Rotation2D r, out Rotation2D result)
        {
            float s = q.S * r.C + q.C * r.S;
            result.C = q.C * r.C - q.S * r.S;
            result.S = s;
        }

        /// <summary>
        /// Gives the angle of r minus the angle of q, so a rotation combined with itself gives S =
        /// 0, C = 1.
        /// </summary>
        public static void MultiplyT(ref Rotation2D q, ref Rotation2D r, out Rotation2D result)
        {
            float s = q.C * r.S - q.S * r.C;
            result.C = q.C * r.C + q.S * r.S;
            result.S = s;
        }

        /// <summary>
        /// A quarter turn maps (1, 0) to (0, 1).
        /// </summary>
        public static void Multiply(ref Rotation2D q, ref Vector2D v, out Vector2D result)
        {
            float x = q.C * v.X - q.S * v.Y;
            result.Y = q.S * v.X + q.C * v.Y;
            result.X = x;
        }

        /// <summary>
        /// Rotates the other way: a quarter turn maps (1, 0) to (0, -1).
        /// </summary>
        public static void MultiplyT(ref Rotation2D q, ref Vector2D v, out Vector2D result)
        {
            float x = q.C * v.X + q.S * v.Y;
            result.Y = -q.S * v.X + q.C * v.Y;
            result.X = x;
        }

        public override string ToString()
        {
            return "Rotation2D(S=" + S + ", C=" + C + ")";
        }
    }
}
