namespace ZALVETIA.Machines.Slot.Events.RespinEvents
{
    /// <summary>The re-spins mode is on: the re-spins play (or a restored round plays on).</summary>
    public class Start
    {
    }
}
