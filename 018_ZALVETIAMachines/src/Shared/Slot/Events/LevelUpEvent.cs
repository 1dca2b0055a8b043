namespace ZALVETIA.Machines.Shared.Slot.Events
{
    /// <summary>The player's level rose (the bets a slot offers may change with it).</summary>
    public class LevelUpEvent
    {
    }
}
