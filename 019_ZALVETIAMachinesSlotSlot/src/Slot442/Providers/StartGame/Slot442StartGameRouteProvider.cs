/*
 * Converts a raw Slot442MaasStartGameResponse into a Slot442MaasStartGameModel. Map parses the
 * available bets, keeps the dynamic max bet only when flagged and picks the bet model. It builds
 * view reels by transposing them and applying the respin sticky icon modifier. Icon values and
 * linking feature data are created against that transposed layout, and only then are the reels
 * transposed again. It finally copies free spin, accumulated win, respin, sticky icon, balance,
 * milestone and average bet data, deriving the respin mode from the first respin counter.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Providers.StartGame
{
    public class Slot442StartGameRouteProvider : IProvider<Slot442MaasStartGameResponse, Slot442MaasStartGameModel>
    {
        #region Private Fields

        private readonly ViewReelsProvider _viewReelsProvider;
        private readonly Slot355PreviousStickyIconsProvider _previousStickyIconsProvider;
        private readonly Slot442IconValuesProvider _iconValuesProvider;
        private readonly Slot442LinkingFeatureProvider _linkingFeatureProvider;
        private readonly IMultiReelEngineHelper _reelEngineHelper;
        private readonly Slot442MainConfig _mainConfig;

        #endregion Private Fields

        #region Public Constructors

        public Slot442StartGameRouteProvider(ViewReelsProvider viewReelsProvider,
            Slot355PreviousStickyIconsProvider previousStickyIconsProvider, Slot442IconValuesProvider iconValuesProvider,
            IMultiReelEngineHelper reelEngineHelper, Slot442MainConfig mainConfig, Slot442LinkingFeatureProvider linkingFeatureProvider)
        {
            _viewReelsProvider = viewReelsProvider;
            _previousStickyIconsProvider = previousStickyIconsProvider;
            _iconValuesProvider = iconValuesProvider;
            _reelEngineHelper = reelEngineHelper;
            _mainConfig = mainConfig;
            _linkingFeatureProvider = linkingFeatureProvider;
        }
        #endregion Public Constructors

        #region Public Methods
        public Slot442MaasStartGameModel ConvertObject(Slot442MaasStartGameResponse obj)
        {
            var retVal = new Slot442MaasStartGameModel();
            Map(obj, retVal);

            return retVal;
        }
        public void Map(Slot442MaasStartGameResponse source, Slot442MaasStartGameModel target)
        {
            target.NextRoute = source.Route.Next;
            // Bet values come from the keys of the bets collection, parsed with long.Parse. A key
            // that is not an integer throws a FormatException.
            target.Bets = source.Bets.Bets.Select(i => long.Parse(i.Key))
                .ToList();
            // Null means no dynamic max bet, and the start game response provider uses that to
            // decide whether to emit the DYNAMIC_MAX_BETS message.
            target.DynamicMaxBet = source.Bets.HigherMaxBet
                ? new DynamicMaxBetModel { OriginalMaxBet = source.Bets.OriginalMaxBet }
                : null;
            target.LastBet = source.Bets.LastBet;
            // Without a bet in the response, the model falls back to LastBet as a Coin bet. With
            // one, the mode string is parsed with Coin passed as the default.
            target.BetModel = source.Bet != null
                ? new TypedBetModel
                {
                    Value = source.Bet.Value,
                    BetType = source.Bet.Mode.ParseValuedEnum(BetType.Coin)
                }
                : new TypedBetModel
                {
                    Value = source.Bets.LastBet,
                    BetType = BetType.Coin
                };
            target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField)
                .Transpose()
                .ApplyModifier(new Slot442RespinViewReelsModifier(_mainConfig.StickyConfig.StickyIconsReplacement, _reelEngineHelper));
            // These calls and the linking feature step must run before the second Transpose below.
            // They receive the transposed, modified reels, while the stored ViewReels end up
            // transposed once more.
            target.IconValues = _iconValuesProvider
                .CreateModel(source.IconValues ?? new System.Collections.Generic.List<Api.Dto.ReSpin.Slot442IconValueDto>(), target.ViewReels);
            target.InitialIconValues = _iconValuesProvider
                .CreateModel(source.InitialIconValues ?? new System.Collections.Generic.List<Api.Dto.ReSpin.Slot442IconValueDto>(), target.ViewReels);
            if (source.LinkingFeature != null)
            {
                target.LinkingFeature = _linkingFeatureProvider
                    .CreateModel(source.LinkingFeature, target.ViewReels);
            }
            // The second Transpose means the start game model keeps reels in the layout from
            // before the first transpose, with the respin modifier applied. The spin route
            // provider, by contrast, keeps its reels transposed.
            target.ViewReels = target.ViewReels.Transpose();
            target.FreeSpins = source.FreeSpins;
            // A missing free spin block or accumulated win gives zero, and FreeSpins itself stays
            // null.
            target.TotalFreeSpinAmount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.AccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            target.Respins = source.Respins;
            // Takes the mode from the first counter; an id that cannot be parsed becomes Green,
            // and no respin state or an empty Counters list means None.
            target.RespinMode = source.Respins?.Counters.FirstOrDefault()?.Id.ToString().ParseValuedEnum(Slot442ReSpinMode.Green) ?? Slot442ReSpinMode.None;
            if (source.PreviousStickyIcons != null)
            {
                target.PreviousStickyIcons = _previousStickyIconsProvider.ConvertObject(source.PreviousStickyIcons);
            }
            if (source.UserStatus != null)
            {
                target.BalanceInCoins = source.UserStatus.BalanceInCoins;
            }
            if ((source.Milestones != null))
            {
                target.Milestones = source.Milestones;
            }
            target.AverageBetInfo = source.AverageBetInfo;
        }
        #endregion Public Methods
    }
}
