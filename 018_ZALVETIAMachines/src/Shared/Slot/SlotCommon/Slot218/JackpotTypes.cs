namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot218
{
    /// <summary>
    /// A wheel machine's jackpot levels, by number (the configs key their values by it; a jackpot sector shows its
    /// level as the state show_{level}). The code names no level.
    /// </summary>
    public enum JackpotTypes
    {
    }
}
