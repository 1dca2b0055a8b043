namespace ZALVETIA.Machines.Slot.Slot.Slot414.Icons
{
    /// <summary>
    /// During free spins this swaps the icons on the top tapes.
    /// </summary>
    public interface ISlot414TopTapesReplacer
    {
        void ReplaceTopTapesFreeSpins();
    }
}
