namespace ZALVETIA.Machines.Slot.Wheel
{
    using SectorContent;

    /// <summary>One sector of a wheel: its place on the wheel and what it holds.</summary>
    public interface IWheelSector
    {
        int Index { get; }

        WheelSegment Segment { get; }

        IWheelSectorContent Content { get; }
    }
}
