using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.MiniGame200
{
    /// <summary>A prize of the Halloween bonus: coins or a multiplier of the bet, or picks.</summary>
    public class BonusHalloweenResponse : IBonusPrizeMessage
    {
        public int id { get; set; }

        public BonusPrizeType type { get; set; }

        public double Multiplier { get; set; }

        public double CoinsPrize { get; set; }

        public int PicksNumber { get; set; }
    }
}
