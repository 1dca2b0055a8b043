namespace ZALVETIA.Machines.Shared.Slot.Wheel.Sector
{
    using System.Collections.Generic;
    using ZALVETIA.Machines.Slot.Wheel;
    using ZALVETIA.Machines.Slot.Wheel.SectorContent;

    /// <summary>
    /// A stop sector told while the wheel already turns: it stands for one of the wheel's sectors (the first until
    /// set), so a spin started on it stops on the sector set last.
    /// </summary>
    public class DynamicWheelSector : IWheelSector
    {
        private readonly IReadOnlyList<IWheelSector> _sectors;
        private IWheelSector _sector;

        public DynamicWheelSector(IReadOnlyList<IWheelSector> sectors)
        {
            _sectors = sectors;
            _sector = sectors[0];
        }

        public int Index => _sector.Index;

        public WheelSegment Segment => _sector.Segment;

        public IWheelSectorContent Content => _sector.Content;

        public void SetSector(int index)
        {
            _sector = _sectors[index];
        }
    }
}
