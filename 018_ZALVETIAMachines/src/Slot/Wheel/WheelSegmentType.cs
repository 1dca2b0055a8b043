namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>
    /// Where a wheel rests on a sector when it is set on it: Left at the sector's start angle (its left edge), Unique
    /// at its middle.
    /// </summary>
    public enum WheelSegmentType
    {
        Left,
        Unique
    }
}
