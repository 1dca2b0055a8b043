namespace ZALVETIA.Machines.Slot.Events.ReelsEvents
{
    /// <summary>The spin's answer brings respins.</summary>
    public class ReSpinInResult
    {
    }
}
