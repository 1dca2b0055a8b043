/*
 * Holds a position P and a rotation Q, and maps points between a local frame and world space.
 * Multiply rotates a point by Q, then adds P. MultiplyT undoes that by subtracting P, then
 * rotating back. For example, with P = (2, 0) and a quarter-turn Q, Multiply maps (1, 0) to (2,
 * 1), and MultiplyT maps (2, 1) back to (1, 0).
 */
namespace Evtero.Physics.Common
{

    public struct Transform2D
    {
        public Vector2D P;
        public Rotation2D Q;

        public Transform2D(ref Vector2D position, ref Rotation2D rotation)
        {
            P = position;
            Q = rotation;
        }

        public void SetIdentity()
        {
            P = Vector2D.Zero;
            Q = Rotation2D.Identity;
        }

        public static Vector2D Multiply(ref Transform2D t, ref Vector2D v)
        {
            float x = t.Q.C * v.X - t.Q.S * v.Y + t.P.X;
            float y = t.Q.S * v.X + t.Q.C * v.Y + t.P.Y;

            return new Vector2D(x, y);
        }

        /// <summary>
        /// x goes into a local first, so v may be the same variable as result.
        /// </summary>
        public static void Multiply(ref Transform2D t, ref Vector2D v, out Vector2D result)
        {
            float x = t.Q.C * v.X - t.Q.S * v.Y + t.P.X;
            result.Y = t.Q.S * v.X + t.Q.C * v.Y + t.P.Y;
            result.X = x;
        }

        public static Vector2D MultiplyT(ref Transform2D t, ref Vector2D v)
        {
            float px = v.X - t.P.X;
            float py = v.Y - t.P.Y;
            float x = t.Q.C * px + t.Q.S * py;
            float y = -t.Q.S * px + t.Q.C * py;

            return new Vector2D(x, y);
        }

        /// <summary>
        /// The offset from P is kept in px and py before anything is written, so v and result may
        /// be the same variable.
        /// </summary>
        public static void MultiplyT(ref Transform2D t, ref Vector2D v, out Vector2D result)
        {
            float px = v.X - t.P.X;
            float py = v.Y - t.P.Y;
            float x = t.Q.C * px + t.Q.S * py;
            result.Y = -t.Q.S * px + t.Q.C * py;
            result.X = x;
        }

        /// <summary> v2 = A.q'*(B.q*v1 + B.p-A.p) </summary>
        public static void MultiplyT(ref Transform2D a, ref Transform2D b, out Transform2D outC)
        {
            // Gives the frame of b expressed in a's frame. Every read of a field happens before
            // that field could be overwritten, so outC may be the same variable as a or b. For
            // example, a = (P (1, 0), quarter turn) and b = (P (1, 1), quarter turn) give P = (1,
            // 0), S = 0, C = 1.
            Vector2D.Subtract(ref b.P, ref a.P, out outC.P);
            Rotation2D.MultiplyT(ref a.Q, ref outC.P, out outC.P);
            Rotation2D.MultiplyT(ref a.Q, ref b.Q, out outC.Q);
        }

        public override string ToString()
        {
            return "Transform2D(P=" + P + " Q=" + Q + ")";
        }
    }

}
