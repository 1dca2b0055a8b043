using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame177
{
    /// <summary>A free spins prize: how many spins and their win multiplier.</summary>
    public class BonusFreeSpinsPrizeMessage : IBonusPrizeMessage
    {
        public int id { get; set; }

        public BonusPrizeType type { get; set; }

        public int freeSpinsNumber { get; set; }

        public int freeSpinsMultiplier { get; set; }
    }
}
