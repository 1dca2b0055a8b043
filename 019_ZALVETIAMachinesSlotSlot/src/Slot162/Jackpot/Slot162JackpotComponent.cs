using ZALVETIA.Machines.Slot.Slot.Slot125.Jackpot;
using ZALVETIA.Machines.Slot.SlotCommon.Slot162;

namespace ZALVETIA.Machines.Slot.Slot.Slot162.Jackpot
{
    /// <summary>
    /// Machine 162's jackpot panel: 125's panel of the progressives 1 to the count, shifted and counted as its custom
    /// config tells (its builder hands it the count, 5, and that config).
    /// </summary>
    internal class Slot162JackpotComponent : Slot125JackpotComponent
    {
        public Slot162JackpotComponent(int jackpotsCount, Slot162CustomConfig customConfig) : base(jackpotsCount, customConfig)
        {
        }
    }
}
