/*
 * Turns a server benefit into the reward the screens read. The benefit's SKU id picks the
 * RewardType. Its raw JSON SKU data, read from a JSON object into the matching SKU data class or
 * taken as a bare value or array, fills Value, ChestInfo or AditionalValues. Data of a shape a
 * case does not expect leaves Value at 0 and ChestInfo null. An SKU id without a case gives
 * NoReward. All of this happens once, in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.API.Model.Reward;
using Slots.Common.API.Model.SkuData;
using Slots.Common.PaymentsV2;

namespace ZALVETIA.Common.UI.Model.Reward
{
    /// <summary>
    /// The kinds of reward a mini-game prize or a board gives.
    /// </summary>
    public enum RewardType
    {
        /// <summary>
        /// The constructor gives this for every SKU id it has no case for.
        /// </summary>
        NoReward,
        Coins,
        DoubleXp,
        TripleXp,
        QuadXp,
        BoostMe,
        UltraBoostMe,
        ExpressBonus,
        DoubleGifts,
        MegaBonus,
        Cashback,
        CashbackWizard,
        Collectibles,
        ColumbusStrikeShot
    }

    /// <summary>
    /// A benefit read for the screens: its kind, its amount (coins, multiplier or duration), the chest it gives
    /// and, for a shot, the ids it still targets.
    /// </summary>
    public class RewardInfo
    {
        public RewardType RewardType { get; }

        public double Value { get; }

        public ChestInfo ChestInfo { get; }

        /// <summary>
        /// Filled only for ColumbusStrikeShot; it stays empty for every other type.
        /// </summary>
        public List<int> AditionalValues { get; } = new List<int>();

        public SkuId SkuId { get; }

        public object SkuData { get; }

        public RewardInfo(BenefitInfo benefitInfo)
        {
            SkuId = benefitInfo.SkuId;
            SkuData = benefitInfo.SkuData;
            // SkuData is held as object, so data is null when it is no JToken. Every case's type
            // checks then fail and Value stays 0.
            var data = SkuData as JToken;
            switch (SkuId)
            {
                case SkuId.Coins:
                    RewardType = RewardType.Coins;
                    Value = Read<CoinsSkuData>(data)?.Amount ?? 0;
                    break;
                case SkuId.XpMultiplier:
                    var xp = Read<XpMultiplierSkuData>(data);
                    // A multiplier of 4 gives QuadXp and 3 gives TripleXp. Any other multiplier,
                    // or data that is no object, gives DoubleXp. For example, Multiplier 3 with
                    // DurationInMins 60 gives TripleXp with a Value of 60.
                    RewardType = xp?.Multiplier == 4 ? RewardType.QuadXp : xp?.Multiplier == 3 ? RewardType.TripleXp : RewardType.DoubleXp;
                    Value = xp?.DurationInMins ?? 0;
                    break;
                case SkuId.BoostMeReward:
                    RewardType = RewardType.BoostMe;
                    Value = Read<BoostRewardSkuData>(data)?.Amount ?? 0;
                    break;
                case SkuId.ExpressBonus:
                    RewardType = RewardType.ExpressBonus;
                    Value = Read<ExpressBonusSkuData>(data)?.Duration ?? 0;
                    break;
                case SkuId.MegaBonus:
                    RewardType = RewardType.MegaBonus;
                    Value = Read<MegaBonusSkuData>(data)?.Duration ?? 0;
                    break;
                case SkuId.DoubleCoinsGift:
                    RewardType = RewardType.DoubleGifts;
                    Value = Read<DoubleCoinsGiftSkuData>(data)?.Duration ?? 0;
                    break;
                case SkuId.Cashback:
                    RewardType = RewardType.Cashback;
                    // Cashback arrives as a bare JSON value, not an object: 10 gives a Value of
                    // 10, and an object or array gives 0.
                    Value = data is JValue cashback ? cashback.Value<double>() : 0;
                    break;
                case SkuId.Collectibles:
                    RewardType = RewardType.Collectibles;
                    // Collectibles come in two shapes. An object is read whole into ChestInfo, and
                    // Value stays 0. A bare value is the chest id and goes into Value, and
                    // ChestInfo stays null.
                    if (data is JObject)
                    {
                        ChestInfo = Read<ChestInfo>(data);
                    }
                    else if (data is JValue chestId)
                    {
                        Value = chestId.Value<double>();
                    }
                    break;
                case SkuId.ColumbusStrikeShot:
                    RewardType = RewardType.ColumbusStrikeShot;
                    // The targets come as a JSON array of ids: [3, 7] gives AditionalValues {3,
                    // 7}. Any other shape leaves the list empty.
                    if (data is JArray targets)
                    {
                        AditionalValues.AddRange(targets.Select(t => t.Value<int>()));
                    }
                    break;
                default:
                    RewardType = RewardType.NoReward;
                    break;
            }
        }

        /// <summary>
        /// Converts only a JSON object; any other token, or null, gives null, which the callers
        /// turn into 0 with ??.
        /// </summary>
        private static T Read<T>(JToken data) where T : class
        {
            return data is JObject jObject ? jObject.ToObject<T>() : null;
        }
    }
}
