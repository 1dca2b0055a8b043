using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame188
{
    /// <summary>A prize of the 188 bonus: coins (coinsPrize) or another kind.</summary>
    public class Slot188BonusPrizeMessage : IBonusPrizeMessage
    {
        public int id { get; set; }

        public BonusPrizeType type { get; set; }

        public double coinsPrize { get; set; }
    }
}
