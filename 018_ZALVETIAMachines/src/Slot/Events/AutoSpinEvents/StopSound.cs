namespace ZALVETIA.Machines.Slot.Events.AutoSpinEvents
{
    /// <summary>The auto spins' sound is to stop while a machine's feature plays.</summary>
    public class StopSound
    {
    }
}
