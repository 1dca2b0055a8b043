namespace ZALVETIA.Machines.Minigame
{
    /// <summary>A mini game's bonus has started (its first round is shown); sent through the machine's event aggregator.</summary>
    public class BonusStartedEvent
    {
    }
}
