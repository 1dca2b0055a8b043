namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player pressed the footer's upgrade button.</summary>
    public class UpgradeButtonPressed
    {
    }
}
