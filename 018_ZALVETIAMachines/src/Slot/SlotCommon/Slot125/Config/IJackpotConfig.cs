namespace ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config
{
    /// <summary>How a jackpot panel moves: the time a shift takes and the step its counting goes by.</summary>
    public interface IJackpotConfig
    {
        int JackpotShiftDuration { get; }

        int JackpotCountingDelta { get; }
    }
}
