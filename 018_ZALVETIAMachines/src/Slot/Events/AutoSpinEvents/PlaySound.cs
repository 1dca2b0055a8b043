namespace ZALVETIA.Machines.Slot.Events.AutoSpinEvents
{
    /// <summary>The auto spins' sound is to play again (a machine's feature that silenced it ended).</summary>
    public class PlaySound
    {
    }
}
