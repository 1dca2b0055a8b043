/*
 * Builds a Slot450CoinDataModel for one coin icon at a grid position by merging three sources. The
 * start-game paytable gives the price, the current spin response gives the multiplier, and the
 * main config gives the jackpot flag and type. Every call reads whatever responses are current at
 * that moment.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Coins
{
    public class Slot450CoinDataProvider : ISlot450CoinDataProvider
    {
        private readonly IResponseProvider<Slot450MaasStartGameModel> _startGameResponseProvider;
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        private readonly IBetManagerProvider _betManagerProvider;
        private readonly Slot450MainConfig _config;

        public Slot450CoinDataProvider(IResponseProvider<Slot450MaasStartGameModel> startGameResponseProvider,
            IResponseProvider<Slot450MaasSpinModel> responseProvider, 
            IBetManagerProvider betManagerProvider,
            Slot450MainConfig config)
        {
            _startGameResponseProvider = startGameResponseProvider;
            _responseProvider = responseProvider;
            _betManagerProvider = betManagerProvider;
            _config = config;
        }

        public Slot450CoinDataModel GetCoinData(int iconId, Point position)
        {
            return new Slot450CoinDataModel()
            {
                DrawableIndex = iconId,
                CurrentPosition = position,
                Price = GetCoinPrice(iconId),
                Multiplier = GetCoinMultiplier(position),
                IsJackpot = IsJackpot(iconId),
                JackpotType = GetJackpotType(iconId)
            };
        }

        /// <summary>
        /// The price is the first prize of the paytable entry whose id equals the icon, cast to
        /// long and multiplied by the bet's FeatureValue; for example, prize 5 with FeatureValue
        /// 200 gives 1000. An icon missing from the paytable costs 0, while an entry with no prizes
        /// makes First throw.
        /// </summary>
        private long GetCoinPrice(int iconId)
        {
            var paytableItem = _startGameResponseProvider.Current.PayTable
                .FirstOrDefault(x => x.id == iconId);
            return paytableItem != null
                ? (long)paytableItem.prizes.First() * _betManagerProvider.BetManager.FeatureValue
                : 0;
        }

        /// <summary>
        /// Returns 0 when there is no spin response, no CoinsAward or no award group containing the
        /// position. If several groups contain the position, the first group's multiplier wins.
        /// </summary>
        private int GetCoinMultiplier(Point position)
        {
            return _responseProvider.Current?.CoinsAward?
                .FirstOrDefault(x => x.Positions.Contains(position))?.Multiplier ?? 0;
        }

        private bool IsJackpot(int iconId)
        {
            return _config.CoinsConfig.JackpotCoinIds
                .Contains(iconId);
        }

        /// <summary>
        /// Returns the value of the first mapping entry whose key matches the icon, or null when
        /// the icon has no entry.
        /// </summary>
        private string GetJackpotType(int iconId)
        {
            return _config.CoinsConfig.IconsIdToJackpotMapping
                .Where(x => x.Key == iconId)
                .Select(x => x.Value)
                .FirstOrDefault();
        }
    }
}
