namespace ZALVETIA.Machines.Slot.Events.RespinEvents
{
    /// <summary>The re-spins round is entered (its start before the re-spins mode is on).</summary>
    public class Begin
    {
    }
}
