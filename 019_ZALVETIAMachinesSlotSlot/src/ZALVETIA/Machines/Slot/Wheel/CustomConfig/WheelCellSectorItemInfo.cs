namespace ZALVETIA.Machines.Slot.Wheel.CustomConfig
{
    /// <summary>
    /// One cell of a wheel's prize in its config: the wheel's sector it stands on.
    /// </summary>
    public class WheelCellSectorItemInfo
    {
        public int SectorIndex { get; set; }
    }
}
