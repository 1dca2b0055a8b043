namespace ZALVETIA.Machines.Slot.SlotCommon.Slot190
{
    /// <summary>One sector of slot 190's bonus wheel as its configuration lists it: the jackpot it holds and how many cells it takes.</summary>
    public class Slot190WheelSectorItem
    {
        public int JackpotId { get; set; }

        public int CellCount { get; set; }
    }
}
