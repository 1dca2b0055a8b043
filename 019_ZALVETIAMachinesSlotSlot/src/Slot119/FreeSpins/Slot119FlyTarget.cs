namespace ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins
{
    /// <summary>A place a free spins' coin flies to: the step of the progress it fills.</summary>
    public class Slot119FlyTarget
    {
        public int Progress { get; set; }
    }
}
