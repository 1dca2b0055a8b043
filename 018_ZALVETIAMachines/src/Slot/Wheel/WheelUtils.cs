namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>Angles on a wheel, in degrees.</summary>
    public static class WheelUtils
    {
        /// <summary>The angle brought onto one turn, [0, 360).</summary>
        public static float AsCircleAngle(float angle)
        {
            var circleAngle = angle % 360f;
            return circleAngle < 0f ? circleAngle + 360f : circleAngle;
        }

        /// <summary>How far the wheel turns to the right from one angle to the other, [0, 360).</summary>
        public static float GetDistance(float fromAngle, float toAngle)
        {
            return AsCircleAngle(toAngle - fromAngle);
        }

        /// <summary>A speed in turns a second as turns a millisecond.</summary>
        public static float ToRotationsPerMillisecond(float rotationsPerSecond)
        {
            return rotationsPerSecond / 1000f;
        }

        /// <summary>A speed in turns a millisecond as degrees a millisecond.</summary>
        public static float ToAnglePerMillisecond(float rotationsPerMillisecond)
        {
            return rotationsPerMillisecond * 360f;
        }

        /// <summary>+1 for a wheel turning right (its angle grows), -1 for one turning left.</summary>
        public static int GetSign(WheelDirection direction)
        {
            return direction == WheelDirection.Right ? 1 : -1;
        }
    }
}
