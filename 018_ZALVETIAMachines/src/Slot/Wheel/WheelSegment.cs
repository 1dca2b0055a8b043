namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>
    /// The wheel's angles (degrees, [0, 360]) over which a sector stands under the pointer; the wheel rests on a
    /// sector at its middle.
    /// </summary>
    public class WheelSegment
    {
        public WheelSegment(float startAngle, float endAngle)
        {
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public float StartAngle { get; }

        public float EndAngle { get; }

        public float MiddleAngle => (StartAngle + EndAngle) / 2f;
    }
}
