/*
 * Converts a raw Slot442MaasSpinResponse into a Slot442MaasSpinModel. Map first builds transposed
 * view reels, then derives win lines, win and balance values, free spin and respin state, icon
 * values, sticky icons, milestones and linking feature data, all against those reels. Next it
 * reads the random feature type and copies only the data that belongs to that feature. Last, when
 * fast spin is enabled, it runs a reel modifier chosen by feature type from a table built in the
 * constructor. The order matters because the icon value, linking and fast spin steps all read
 * target.ViewReels or other target fields set earlier in Map.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.ScatteredRandomWilds;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Providers.Spin
{
    public class Slot442MaasSpinRouteProvider : IProvider<Slot442MaasSpinResponse, Slot442MaasSpinModel>
    {
        #region Private Fields

        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly Slot442WildsReplacementProvider _wildsReplacementProvider;
        private readonly Slot355NewStickyIconsProvider _stickyIconsProvider;
        private readonly Slot442IconValuesProvider _iconValuesProvider;
        private readonly Slot442LinkingFeatureProvider _linkingFeatureProvider;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
        /// <summary>
        /// Holds one reel-modifying action per feature type, covering FullReelWilds,
        /// ScatteredRandomWilds and SymbolReplacement. Any other feature type has no entry.
        /// </summary>
        private readonly Dictionary<Slot442FeatureType, Action<Slot442MaasSpinModel>> _fastSpinFeatureActions;

        #endregion Private Fields

        #region Public Constructors

        public Slot442MaasSpinRouteProvider(ViewReelsProvider reelsProvider, WinLinesProvider winLinesProvider,
            Slot442WildsReplacementProvider wildsReplacementProvider, Slot355NewStickyIconsProvider stickyIconsProvider,
            Slot442IconValuesProvider iconValuesProvider, Slot442LinkingFeatureProvider linkingFeatureProvider,
            ISlotFastSpinConditionProvider fastSpinConditionProvider, Slot442MainConfig mainConfig)
        {
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _wildsReplacementProvider = wildsReplacementProvider;
            _stickyIconsProvider = stickyIconsProvider;
            _iconValuesProvider = iconValuesProvider;
            _linkingFeatureProvider = linkingFeatureProvider;
            _fastSpinConditionProvider = fastSpinConditionProvider;
            // The lambdas capture mainConfig rather than storing it in a field. Two of them also
            // read target fields, ScatteredRandomWilds and LowToHighIconReplacementId, so they
            // only work after Map has filled those fields. FullReelWilds uses only the first
            // configured wild icon.
            _fastSpinFeatureActions = new Dictionary<Slot442FeatureType, Action<Slot442MaasSpinModel>>
            {
                    {
                        Slot442FeatureType.FullReelWilds,
                        (target) => target.ViewReels.ApplyModifier(
                            new IconToTallSymbolViewReelModifier(
                                mainConfig.Icons.WildIcons[0],
                                mainConfig.Icons.TallWildSymbol,
                                mainConfig.Icons.NoIcon))
                    },
                    {
                        Slot442FeatureType.ScatteredRandomWilds,
                        (target) => target.ViewReels.ApplyModifier(
                            new ReplacePoolIconIndexesWithRandomIconViewReelsModifier(
                                target.ScatteredRandomWilds.Replacements,
                                mainConfig.Icons.WildIcons.ToList()))
                    },
                    {
                        Slot442FeatureType.SymbolReplacement,
                        (target) => target.ViewReels.ApplyModifier(
                            new ReplacePoolIconsWithRandomIconViewReelsModifier(
                                mainConfig.Icons.LowIcons,
                                new List<int>
                                {
                                    target.LowToHighIconReplacementId
                                }))
                    }
            };

        }

        #endregion Public Constructors

        #region Public Methods

        public Slot442MaasSpinModel ConvertObject(Slot442MaasSpinResponse obj)
        {
            var retVal = new Slot442MaasSpinModel();
            Map(obj, retVal);

            return retVal;
        }

        public void Map(Slot442MaasSpinResponse source, Slot442MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            // The reels are transposed before use, and every later step that receives
            // target.ViewReels works on this transposed layout.
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
            if (source.Combinations != null)
            {
                // The combinations are given the reel count before the win line conversion on the
                // next step, so this must stay ahead of that call. Null combinations skip this and
                // are passed on as they are.
                source.Combinations.ReelCount = target.ViewReels.Count;
            }
            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            target.WinAmount = source.WinInfo.WinAmount;
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.Normal);
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            target.Bet = source.Bet;
            // Missing free spin data yields zero counts. IsAnyFreeSpins needs both the data and a
            // total above zero, so a free spin block with a total of 0 still counts as no free
            // spins.
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;

            target.RespinsWon = source.RespinsWon;
            // The mode is parsed from the first reward's ModeId, with Green passed as the parse
            // default. No RespinsWon gives None.
            target.RespinMode = source.RespinsWon?.Rewards.First().ModeId.ToString().ParseValuedEnum(Slot442ReSpinMode.Green) ?? Slot442ReSpinMode.None;

            // Null icon value lists are replaced with empty lists, so CreateModel always receives
            // a list. Both calls depend on ViewReels being set above.
            target.IconValues = _iconValuesProvider
                .CreateModel(source.IconValues ?? new List<Api.Dto.ReSpin.Slot442IconValueDto>(), target.ViewReels);
            target.InitialIconValues = _iconValuesProvider
                .CreateModel(source.InitialIconValues ?? new List<Api.Dto.ReSpin.Slot442IconValueDto>(), target.ViewReels);

            if (source.NewStickyIcons != null)
            {
                target.NewStickyIcons = _stickyIconsProvider.ConvertObject(source.NewStickyIcons);
            }
            if (source.MilestonesUpdate != null)
            {
                target.Milestones = source.MilestonesUpdate;
            }
            if (source.LinkingFeature != null)
            {
                target.LinkingFeature = _linkingFeatureProvider
                    .CreateModel(source.LinkingFeature, target.ViewReels);
            }
            // The feature type decides which optional payload is read. For example,
            // ScatteredRandomWilds reads WildsReplacement, SymbolReplacement reads
            // LowToHighIconReplacement, and DoublePayingSymbols reads DoublePaySymbol. The other
            // payloads are left unset.
            target.RandomFeatureType = source.RandomFeature.FeatureId.ToString()
                        .ParseValuedEnum(Slot442FeatureType.None);
            if (target.RandomFeatureType == Slot442FeatureType.ScatteredRandomWilds)
            {
                target.ScatteredRandomWilds = _wildsReplacementProvider
                    .ConvertObject(source.WildsReplacement);
            }
            if (target.RandomFeatureType == Slot442FeatureType.SymbolReplacement)
            {
                target.LowToHighIconReplacementId = source.LowToHighIconReplacement.ToIconId;
            }
            if (target.RandomFeatureType == Slot442FeatureType.DoublePayingSymbols)
            {
                target.DoublePaySymbolId = source.DoublePaySymbol.IconId;
            }

            // The table lookup runs only when fast spin is enabled. DoublePayingSymbols and None
            // have no entry, so their reels are left as built. This step must stay last, because
            // the actions read the feature fields assigned just above.
            if (_fastSpinConditionProvider.IsFastSpinEnabled()
                && _fastSpinFeatureActions.TryGetValue(target.RandomFeatureType, out var fastspinAction))
            {
                fastspinAction.Invoke(target);
            }
        }

        #endregion Public Methods
    }
}
