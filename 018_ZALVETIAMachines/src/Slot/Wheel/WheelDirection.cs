namespace ZALVETIA.Machines.Slot.Wheel
{
    /// <summary>The way a wheel turns: to the right its angle grows, to the left it falls.</summary>
    public enum WheelDirection
    {
        Right,
        Left
    }
}
