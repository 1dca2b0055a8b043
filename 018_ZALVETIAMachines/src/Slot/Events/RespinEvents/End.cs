namespace ZALVETIA.Machines.Slot.Events.RespinEvents
{
    /// <summary>The re-spins round is over, its end flow played.</summary>
    public class End
    {
    }
}
