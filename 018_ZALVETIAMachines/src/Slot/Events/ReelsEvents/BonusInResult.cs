namespace ZALVETIA.Machines.Slot.Events.ReelsEvents
{
    /// <summary>The spin's answer brings a bonus.</summary>
    public class BonusInResult
    {
    }
}
