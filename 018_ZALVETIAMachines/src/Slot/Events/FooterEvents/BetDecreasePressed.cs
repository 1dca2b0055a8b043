namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player pressed the footer's bet decrease button.</summary>
    public class BetDecreasePressed
    {
    }
}
