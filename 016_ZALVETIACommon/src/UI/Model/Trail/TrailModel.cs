/*
 * Converts trail board-game responses into UI models. A dice-throw response becomes
 * TrailThrowData, which keeps the dice result, the finished flag and a TrailRewardInfo built from
 * the first reward and the spot type. TrailRewardInfo reads the reward's JSON payload according to
 * its SKU and reduces it to one Amount: a coin count for coins, or a duration in hours for timed
 * boosts.
 */
using System;
using System.Linq;
using ZALVETIA.Common.UI.Model.Reward;
using Evtero.Ext;
using Newtonsoft.Json.Linq;
using Slots.Common.API.Model.SkuData;
using Slots.Common.API.Model.Trail;
using Slots.Common.PaymentsV2;

namespace ZALVETIA.Common.UI.Model.Trail
{
    public class TrailRewardInfo
    {
        public TrailSpotRewardType TrailSpotRewardType { get; }

        public TrailRewardType TrailRewardType { get; }

        public double Amount { get; }

        public TrailRewardInfo(ThrowRewardInfo rewardInfo, string spotType)
        {
            TrailSpotRewardType = spotType.ParseValuedEnum(TrailSpotRewardType.Red);
            // An SKU not listed here leaves TrailRewardType at its default value and Amount at 0.
            switch (rewardInfo.SkuId)
            {
                case SkuId.Coins:
                    TrailRewardType = TrailRewardType.Coins;
                    // SkuData must be a JObject, because the as-cast gives null otherwise and
                    // ToObject is then called on null.
                    var coinsSkuData = (rewardInfo.SkuData as JObject).ToObject<CoinsSkuData>();
                    Amount = coinsSkuData.Amount;
                    break;
                case SkuId.ExpressBonus:
                    TrailRewardType = TrailRewardType.ExpressBonus;
                    var expressBonusSkuData = (rewardInfo.SkuData as JObject).ToObject<ExpressBonusSkuData>();
                    // The payload duration is in milliseconds, so 5,400,000 ms gives 1.5 hours.
                    Amount = TimeSpan.FromMilliseconds(expressBonusSkuData.Duration).TotalHours;
                    break;
                case SkuId.DoubleCoinsGift:
                    TrailRewardType = TrailRewardType.DoubleGifts;
                    var doubleCoinsSkuData = (rewardInfo.SkuData as JObject).ToObject<DoubleCoinsGiftSkuData>();
                    Amount = TimeSpan.FromMilliseconds(doubleCoinsSkuData.Duration).TotalHours;
                    break;
                case SkuId.XpMultiplier:
                    var xpSkuData = (rewardInfo.SkuData as JObject).ToObject<XpMultiplierSkuData>();
                    // A multiplier of exactly 3 maps to TripleXp, and any other value, not only 2,
                    // maps to DoubleXp.
                    TrailRewardType = xpSkuData.Multiplier == 3 ? TrailRewardType.TripleXp : TrailRewardType.DoubleXp;
                    // Here the duration is in minutes, so 90 minutes gives 1.5 hours.
                    Amount = TimeSpan.FromMinutes(xpSkuData.DurationInMins).TotalHours;
                    break;
                case SkuId.MegaBonus:
                    TrailRewardType = TrailRewardType.MegaBonus;
                    var megaBonusSkuDate = (rewardInfo.SkuData as JObject).ToObject<MegaBonusSkuData>();
                    Amount = TimeSpan.FromMilliseconds(megaBonusSkuDate.Duration).TotalHours;
                    break;
                case SkuId.BoostMeReward:
                    TrailRewardType = TrailRewardType.BoostMe;
                    var boostBonusSkuDate = (rewardInfo.SkuData as JObject).ToObject<BoostRewardSkuData>();
                    // The boost payload's Amount is treated as minutes and converted to hours in
                    // the same way.
                    Amount = TimeSpan.FromMinutes(boostBonusSkuDate.Amount).TotalHours;
                    break;
            }
        }
    }

    public class TrailAreaRewardInfo
    {
        public double CoinsAmount { get; }

        public TrailAreaRewardInfo(TrailPrizeInfo prizeInfo)
        {
            CoinsAmount = prizeInfo.Coins;
        }
    }

    public class TrailThrowData
    {
        public int DiceResult { get; }

        public bool IsFinished { get; }

        /// <summary>
        /// Starts equal to the dice result but, unlike the other values, can be changed after
        /// construction.
        /// </summary>
        public int PlayerStepNumber { get; set; }

        public TrailRewardInfo RewardInfo { get; }

        public TrailThrowData(TrailThrowDiceResponse response)
        {
            DiceResult = response.DiceNum;
            IsFinished = response.Finished;
            PlayerStepNumber = response.DiceNum;
            // First throws if the reward list is empty, and any rewards after the first are
            // ignored.
            RewardInfo = new TrailRewardInfo(response.RewardInfo.First(), response.SpotType);
        }
    }
}
