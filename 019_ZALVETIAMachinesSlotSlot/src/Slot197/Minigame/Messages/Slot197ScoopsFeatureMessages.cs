namespace ZALVETIA.Machines.Slot.Slot.Slot197.Minigame.Messages
{
    /// <summary>The scoops feature's start, update or finish, as its mini game hears them (no file reads a member).</summary>
    public class Slot197ScoopsFeatureMessage
    {
    }

    /// <summary>The scoops feature's multiplier changed, as its mini game hears it (no file reads a member).</summary>
    public class Slot197ScoopsFeatureMultiplierUpdatedMessage
    {
    }
}
