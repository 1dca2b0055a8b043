using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins
{
    /// <summary>A coin icon an answer replaces: its cell and the icons it turns from and into.</summary>
    public class Slot450CoinReplacementModel
    {
        public Point Position { get; set; }

        public int FromIconId { get; set; }

        public int ToIconId { get; set; }
    }
}
