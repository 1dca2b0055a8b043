using ZALVETIA.Machines.Slot.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot221
{
    /// <summary>
    /// Where Slot221's wheel stops on a prize: the sector, the angle it slows down from and how long it takes (ms).
    /// </summary>
    public class Slot221WheelSectorSelectionResult
    {
        public int Duration { get; set; }

        public float AdjustDistanceAngle { get; set; }

        public IWheelSector StopSector { get; set; }
    }
}
