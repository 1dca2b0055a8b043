namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player asked for the highest bet.</summary>
    public class BetIncreaseMaxPressed
    {
    }
}
