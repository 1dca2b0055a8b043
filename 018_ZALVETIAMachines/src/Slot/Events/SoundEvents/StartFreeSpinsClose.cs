namespace ZALVETIA.Machines.Slot.Events.SoundEvents
{
    /// <summary>The free spins' start popup closed (its close sound plays): the free spins' own scene can show.</summary>
    public class StartFreeSpinsClose
    {
    }
}
