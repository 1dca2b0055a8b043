// ReSharper disable CompareOfFloatsByEqualityOperator

using System;

namespace Evtero.Utils
{
    public static class InverseKinematic
    {
        /// <summary>
        /// One-bone solve: the bone points at the target. Only when stretch or compress is set is X
        /// scaled by the target distance divided by the length of bone2Position.
        /// </summary>
        public static void Calculate(in Vector2D bone1Position, in Vector2D bone2Position, in Vector2D targetPosition, bool compress, bool stretch, CompressStretchMode mode, out IkResult result)
        {
            result.Angle = Vector2D.Angle(bone1Position, targetPosition);
            result.Scale = Vector2D.One;
            if (stretch | compress)
            {
                float scale = Vector2D.Length(bone2Position);
                Vector2D.Distance(targetPosition, bone1Position, out float length);
                float s = length / scale;
                // Example: bone length 10 and target distance 15 give s 1.5, applied only with
                // stretch. KeepArea then sets Y to about 0.667, and any other mode leaves Y at 1.
                if (s > 1f & stretch || s < 1f & compress)
                {
                    result.Scale.X = s;
                    switch (mode)
                    {
                        case CompressStretchMode.KeepAspect:
                            result.Scale.Y = s;
                            break;
                        case CompressStretchMode.KeepArea:
                            result.Scale.Y = 1f / s;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Two-bone solve using the law of cosines. The lengths of bone2Position and bone3Position
        /// are the first and second bone lengths.
        /// </summary>
        public static void Calculate(in Vector2D bone1Position, in Vector2D bone2Position, in Vector2D bone3Position, in Vector2D targetPosition, BendDirection bendDirection, bool stretch, CompressStretchMode mode, out IkPairResult result)
        {
            float rootAngle;
            float l1 = Vector2D.Length(bone2Position);
            float l2 = Vector2D.Length(bone3Position);
            Vector2D.Distance(targetPosition, bone1Position, out float tx);
            result.Angle1 = Vector2D.Angle(bone1Position, targetPosition);
            result.Angle2 = (float)Math.PI;
            result.Scale = Vector2D.One;
            float lengthSquared = l1 * l1;
            float tx2 = tx * tx;
            float localY = bone2Position.Y;
            float c = l1 - l2;
            // A target closer than the difference of the two lengths cannot be reached. The second
            // bone stays folded back at pi, and if it is the longer one, the first bone turns away
            // by pi so the second bone points toward the target.
            if (tx < Math.Abs(c))
            {
                if (c < 0f)
                {
                    result.Angle1 -= (float)Math.PI;
                }
            }
            else if (tx <= l1 + l2)
            {
                float l2Squared = l2 * l2;
                float b2 = 2f * l1;
                // bendDirection cast to int sets the side of the bend. Example: l1 3, l2 4, tx 5
                // subtracts acos(0.6), about 0.927, from Angle1 and leaves Angle2 at pi - acos(0),
                // which is pi/2.
                result.Angle1 -= MathHelper.Acos((tx2 + lengthSquared - l2Squared) / (b2 * tx)) * (int)bendDirection;
                result.Angle2 -= MathHelper.Acos((l2Squared + lengthSquared - tx2) / (b2 * l2)) * (int)bendDirection;
            }
            else
            {
                // A target beyond the full reach straightens the chain, and stretch scales it by
                // tx / (l1 + l2).
                result.Angle2 = 0f;
                if (stretch)
                {
                    float scale = tx / (l1 + l2);
                    result.Scale.X = scale;
                    switch (mode)
                    {
                        case CompressStretchMode.KeepAspect:
                            result.Scale.Y = scale;
                            break;
                        case CompressStretchMode.KeepArea:
                            result.Scale.Y = 1f / scale;
                            break;
                    }
                }
            }
            // A first-bone offset with a Y part tilts the bone's rest direction. That angle is
            // subtracted from Angle1 and added to Angle2, which keeps their sum unchanged.
            if (localY != 0f)
            {
                rootAngle = Vector2D.Angle(Vector2D.Zero, bone2Position);
                result.Angle1 -= rootAngle;
                result.Angle2 += rootAngle;
            }
        }
    }
}
