namespace ZALVETIA.Machines.Slot.Events.AutoSpinEvents
{
    /// <summary>Auto spins end, with that many left.</summary>
    public class End
    {
        public End(long count)
        {
            Count = count;
        }

        public long Count { get; }
    }
}
