namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player pressed the footer's spin button.</summary>
    public class SpinPressed
    {
    }
}
