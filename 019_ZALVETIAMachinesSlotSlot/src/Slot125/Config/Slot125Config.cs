using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot125.Config
{
    /// <summary>
    /// The custom config of machine 125's family as their builders load it (142's): its jackpot panel's keys, which its
    /// jackpot component reads.
    /// </summary>
    public class Slot125Config : Slot125JackpotConfig
    {
    }
}
