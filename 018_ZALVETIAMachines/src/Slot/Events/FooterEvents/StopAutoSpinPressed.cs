namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player pressed the footer's button that ends the auto spins.</summary>
    public class StopAutoSpinPressed
    {
    }
}
