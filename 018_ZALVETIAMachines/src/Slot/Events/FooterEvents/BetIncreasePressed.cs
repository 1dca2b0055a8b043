namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player pressed the footer's bet increase button.</summary>
    public class BetIncreasePressed
    {
    }
}
