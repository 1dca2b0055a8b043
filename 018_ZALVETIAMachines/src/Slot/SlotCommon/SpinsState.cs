namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>The kind of spin the last server result belongs to.</summary>
    public enum SpinsState
    {
        Regular,
        FreeSpins,
        ReSpins,
        Bonus
    }
}
