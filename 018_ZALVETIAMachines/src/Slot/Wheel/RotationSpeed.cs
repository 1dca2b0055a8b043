namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>A wheel's speed, given in turns a second; the states turn it in degrees a millisecond.</summary>
    public class RotationSpeed
    {
        public RotationSpeed(float rotationsPerSecond)
        {
            RotationsPerSecond = rotationsPerSecond;
        }

        public float RotationsPerSecond { get; }

        public float DegreesPerMillisecond => RotationsPerSecond * 360f / 1000f;
    }
}
