namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player asked for the lowest bet.</summary>
    public class BetDecreaseMaxPressed
    {
    }
}
