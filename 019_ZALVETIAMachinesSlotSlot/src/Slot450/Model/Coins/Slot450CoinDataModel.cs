using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins
{
    /// <summary>What a coin shows: its icon, cell, price, multiplier and the jackpot it stands for, if any.</summary>
    public class Slot450CoinDataModel
    {
        public int DrawableIndex { get; set; }

        public Point CurrentPosition { get; set; }

        public long Price { get; set; }

        public int Multiplier { get; set; }

        public bool IsJackpot { get; set; }

        public string JackpotType { get; set; }
    }
}
