namespace ZALVETIA.Machines.Slot.Events.AutoSpinEvents
{
    /// <summary>Auto spins begin, that many of them.</summary>
    public class Start
    {
        public Start(long count)
        {
            Count = count;
        }

        public long Count { get; }
    }
}
