using ZALVETIA.Machines.Slot.Slot.Slot125.Jackpot;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot147.Jackpot
{
    /// <summary>
    /// Machine 147's jackpot panel, which 153 shows too: the jackpots of the progressives 1 to the count, as machine 125's
    /// family draws and counts them.
    /// </summary>
    internal class Slot147JackpotComponent : Slot125JackpotComponent
    {
        public Slot147JackpotComponent(int jackpotsCount, IJackpotConfig slotConfig) : base(jackpotsCount, slotConfig)
        {
        }
    }
}
