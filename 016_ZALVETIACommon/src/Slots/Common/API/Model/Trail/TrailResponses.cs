using System.Collections.Generic;
using Slots.Common.API.Model.Reward;

namespace Slots.Common.API.Model.Trail
{
    /// <summary>
    /// A throw of the trail's dice: the number thrown, the spot reached and what it gave.
    /// </summary>
    public class TrailThrowDiceResponse
    {
        public int DiceNum { get; set; }

        public bool Finished { get; set; }

        public string SpotType { get; set; }

        public IList<ThrowRewardInfo> RewardInfo { get; set; } = new List<ThrowRewardInfo>();
    }

    /// <summary>
    /// A benefit a throw gave.
    /// </summary>
    public class ThrowRewardInfo : BenefitInfo
    {
    }

    /// <summary>
    /// The coins an area of the trail gives.
    /// </summary>
    public class TrailPrizeInfo
    {
        public double Coins { get; set; }
    }
}
