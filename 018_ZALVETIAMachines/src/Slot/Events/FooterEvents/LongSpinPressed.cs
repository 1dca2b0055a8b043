namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player held the footer's spin button (the auto spins' panel opens).</summary>
    public class LongSpinPressed
    {
    }
}
