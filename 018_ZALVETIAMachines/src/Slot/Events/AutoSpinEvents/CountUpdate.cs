namespace ZALVETIA.Machines.Slot.Events.AutoSpinEvents
{
    /// <summary>An auto spin starts, with that many left.</summary>
    public class CountUpdate
    {
        public CountUpdate(long count)
        {
            Count = count;
        }

        public long Count { get; }
    }
}
