using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Components.ProgressPanel
{
    /// <summary>What a bonus brought: the scatter pick it ended on and its progressive prize.</summary>
    public class SlotBonusResult
    {
        public ScatterInfo ScatterInfo { get; set; }

        public double ProgressivePrize { get; set; }

        /// <summary>The bonus brought a jackpot (a wheel's jackpot sector).</summary>
        public bool IsJackpotWon { get; set; }
    }

    /// <summary>What a progress panel's update found: whether the panel filled and its bonus is due.</summary>
    public class ProgressResult
    {
        public bool IsBonus { get; set; }
    }
}
