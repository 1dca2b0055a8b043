using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame190
{
    /// <summary>A prize of the 190 bonus; a jackpot names its tier by jackpotId.</summary>
    public class Slot190BonusPrizeMessage : IBonusPrizeMessage
    {
        public int id { get; set; }

        public BonusPrizeType type { get; set; }

        public int jackpotId { get; set; }
    }
}
