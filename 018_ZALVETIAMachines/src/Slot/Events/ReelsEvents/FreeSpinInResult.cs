namespace ZALVETIA.Machines.Slot.Events.ReelsEvents
{
    /// <summary>The spin's answer brings free spins.</summary>
    public class FreeSpinInResult
    {
    }
}
