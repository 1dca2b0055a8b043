namespace ZALVETIA.Machines.Slot.Wheel
{
    using System.Collections.Generic;

    /// <summary>Finds the sector under the pointer at a wheel's angle.</summary>
    public interface ISectorDetector
    {
        IWheelSector Detect(float angle, IReadOnlyList<IWheelSector> sectors);
    }
}
