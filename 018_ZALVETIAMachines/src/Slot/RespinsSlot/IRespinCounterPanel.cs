namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>The panel that counts a machine's re-spins left (machine 212's re-spins show it, count it down and hide it).</summary>
    public interface IRespinCounterPanel
    {
        void Show(int count);

        void Decrement();

        void Hide();
    }
}
