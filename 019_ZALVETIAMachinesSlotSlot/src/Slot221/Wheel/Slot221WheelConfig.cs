using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Wheel.CustomConfig;

namespace ZALVETIA.Machines.Slot.Slot.Slot221.Wheel
{
    /// <summary>
    /// Slot221's wheel as its sector selector reads it: its prizes' sectors, its speed in turns a second and the
    /// share of it the wheel slows down to before it stops.
    /// </summary>
    public class Slot221WheelConfig
    {
        public List<Slot221WheelSectorConfig> SectorConfig { get; set; } = new List<Slot221WheelSectorConfig>();

        public float RotationsPerSecond { get; set; }

        public float DecelerationFactor { get; set; }
    }

    /// <summary>
    /// A prize of Slot221's wheel: its id, its place among the prizes shown and the cells it stands on.
    /// </summary>
    public class Slot221WheelSectorConfig
    {
        public int PrizeId { get; set; }

        public int DisplayIndex { get; set; }

        public List<WheelCellSectorItemInfo> SubSectors { get; set; } = new List<WheelCellSectorItemInfo>();
    }
}
