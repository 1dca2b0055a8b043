/*
 * Spin response that Newtonsoft.Json fills from the server's keys, extending the shared base
 * model. Keys absent from the JSON leave their properties null, which is why the coin processor
 * null-checks InitialCoins, CoinsAward, CoinIconReplacements and both frame fields. SocialJackpot
 * has no JsonProperty attribute, so it is bound by its own property name.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Ante;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Collector;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Corners;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheels;
using Newtonsoft.Json;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model
{
    public class Slot450MaasSpinModel : Slot450MaasBaseModel
    {
        [JsonProperty("symbolPool")]
        public string SymbolPool { get; set; }

        /// <summary>
        /// The coin processor keeps only the coins whose position matches a frame point.
        /// </summary>
        [JsonProperty("initialCoins")]
        public List<Slot450CoinModel> InitialCoins { get; set; }

        [JsonProperty("coinsAward")]
        public List<Slot450CoinsAwardModel> CoinsAward { get; set; }

        /// <summary>
        /// Both coin paths sort these by X then Y and remove the frame icons at their positions;
        /// ToIconId and Position also key the coin data lookup.
        /// </summary>
        [JsonProperty("coinIconReplacements")]
        public List<Slot450CoinReplacementModel> CoinIconReplacements { get; set; }

        [JsonProperty("coinMultzAfter")]
        public List<Slot450CoinModel> CoinMultzAfter { get; set; }

        /// <summary>
        /// When this is null, the processor falls back to the start-game response's FramesByBet.
        /// </summary>
        [JsonProperty("FramesByBetUpdate")]
        public List<Slot450FramesByBetInfoModel> FramesByBetUpdate { get; set; }

        /// <summary>
        /// Its FramesUpdate supplies the frame points used during free spins.
        /// </summary>
        [JsonProperty("FramesFreeSpins")]
        public Slot450FramesFreeSpinsModel FramesFreeSpins { get; set; }

        [JsonProperty("frameWinCorner")]
        public Slot450FrameWinCornerModel FrameWinCorner { get; set; }

        [JsonProperty("traitSelect")]
        public TraitSelectModel TraitSelect { get; set; }

        [JsonProperty("wheelSpin")]
        public Slot450BigWheelModel BigWheel { get; set; }

        [JsonProperty("antePurchase")]
        public Slot450AntePurchaseModel AntePurchase { get; set; }

        [JsonProperty("potentialBetArray")]
        public List<int> PotentialBetArray { get; set; }

        [JsonProperty("CoinCollector")]
        public Slot450CoinCollectorModel CoinCollectorModel { get; set; }

        /// <summary>The social jackpot's battle a wheel's answer carries (its jackpot popup reads its win).</summary>
        public ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot.Slot379SocialJackpotDto SocialJackpot { get; set; }
    }
}
