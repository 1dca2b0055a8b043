namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>The panel that counts a machine's re-spins left (machine 212's re-spins show it, count it down and hide it; 137's set it on recovery).</summary>
    public interface IRespinCounterPanel
    {
        void Show(int count);

        void Decrement();

        void Hide();

        /// <summary>Sets the count shown (137's re-spins' recovery).</summary>
        void ManualUpdate(int count);
    }
}
