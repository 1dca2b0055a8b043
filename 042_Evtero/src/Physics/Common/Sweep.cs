namespace Evtero.Physics.Common
{

    /// <summary>
    /// Motion of a body over one time step, from (C0, A0) at fraction Alpha0 to (C, A) at the end
    /// of the step.
    /// </summary>
    public struct Sweep
    {
        /// <summary> local center of mass position </summary>
        public Vector2D LocalCenter;

        /// <summary> center world positions </summary>
        public Vector2D C0, C;

        /// <summary> world angles </summary>
        public float A0, A;

        /// <summary> Fraction of the current time step in the range [0,1]
        /// c0 and a0 are the positions at alpha0. </summary>
        public float Alpha0;

        /// <summary>
        /// beta 0 gives the pose at C0/A0 and beta 1 the pose at C/A. The centre of mass is
        /// interpolated, then moved back by the rotated local centre to give the body origin.
        /// </summary>
        public void GetTransform(float beta, out Transform2D xf)
        {
            xf = default(Transform2D);

            Vector2D t1, t2;

            // xf.p = (1.0f - beta) * c0 + beta * c;
            Vector2D.Multiply(ref C0, (1.0f - beta), out t1);
            Vector2D.Multiply(ref C, beta, out t2);
            Vector2D.Add(ref t1, ref t2, out xf.P);

            // float angle = (1.0f - beta) * a0 + beta * a;
            float angle = (1.0f - beta) * A0 + beta * A;
            xf.Q.Set(angle);

            // xf.p -= Mul(xf.q, localCenter);
            Rotation2D.Multiply(ref xf.Q, ref LocalCenter, out t1);
            Vector2D.Subtract(ref xf.P, ref t1, out xf.P);
        }

        public void Advance(float alpha)
        {
            // Rescales alpha into the part of the step that remains; for example, Alpha0 = 0.2 and
            // alpha = 0.6 give beta = 0.5. Alpha0 must be below 1.
            float beta = (alpha - Alpha0) / (1.0f - Alpha0);

            Vector2D t1;
            Vector2D.Subtract(ref C, ref C0, out t1);
            Vector2D.Multiply(ref t1, beta, out t1);
            Vector2D.Add(ref C0, ref t1, out C0);

            A0 += beta * (A - A0);
            Alpha0 = alpha;
        }

        /// <summary> Shift both angles by whole turns so that A0 lies between 0 and 2 pi </summary>
        public void Normalize()
        {
            // Example: A0 = 7 and A = 8 give d = 2pi, so A0 becomes about 0.717 and A about 1.717;
            // their difference is kept.
            const float twoPi = 2.0f * (float)System.Math.PI;
            float d = twoPi * (float)System.Math.Floor(A0 / twoPi);
            A0 -= d;
            A -= d;
        }

    }

}
