namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player pressed a footer's line button: the slot plays that many lines.</summary>
    public class LinesSetPressed
    {
        public LinesSetPressed(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }
}
