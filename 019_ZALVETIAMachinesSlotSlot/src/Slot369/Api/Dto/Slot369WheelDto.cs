namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto
{
    /// <summary>The wheel's spin: the sector it stops on (one of Slot369WheelSectorType's) and what it pays (invented form).</summary>
    public class Slot369WheelDto
    {
        public int SectorIndex { get; set; }

        public string SectorType { get; set; }

        public long WinAmount { get; set; }
    }
}
