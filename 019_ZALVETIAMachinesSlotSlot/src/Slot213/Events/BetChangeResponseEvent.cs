namespace ZALVETIA.Machines.Slot.Slot.Slot213.Events
{
    /// <summary>The answer to a bet change request: whether the player let the bet change, and whose request it answers.</summary>
    public class BetChangeResponseEvent
    {
        public BetChangeResponseEvent(bool userChangedBet, string targetName)
        {
            UserChangedBet = userChangedBet;
            TargetName = targetName;
        }

        public bool UserChangedBet { get; }

        public string TargetName { get; }
    }
}
