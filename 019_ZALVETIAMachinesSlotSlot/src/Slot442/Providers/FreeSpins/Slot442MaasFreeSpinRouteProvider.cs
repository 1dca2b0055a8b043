/*
 * Converts a free spin server response into the spin model the slot uses. Reels are converted and
 * transposed first, because the reel count, icon values and linking feature are all derived from
 * that grid. Optional sections are copied only when present. Random feature details are read only
 * for the feature type the response names. ConvertObject always maps into a new model, so fields
 * that are skipped keep their defaults.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.ScatteredRandomWilds;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using Evtero.Ext;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Providers.FreeSpins
{
    public class Slot442MaasFreeSpinRouteProvider : IProvider<Slot442MaasFreeSpinResponse, Slot442MaasSpinModel>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly Slot442WildsReplacementProvider _wildsReplacementProvider;
        private readonly Slot355NewStickyIconsProvider _stickyIconsProvider;
        private readonly Slot442IconValuesProvider _iconValuesProvider;
        private readonly Slot442LinkingFeatureProvider _linkingFeatureProvider;

        public Slot442MaasFreeSpinRouteProvider(ViewReelsProvider reelsProvider,
            WinLinesProvider winLinesProvider,
            Slot442WildsReplacementProvider wildsReplacementProvider,
            Slot355NewStickyIconsProvider stickyIconsProvider,
            Slot442IconValuesProvider iconValuesProvider,
            Slot442LinkingFeatureProvider linkingFeatureProvider)
        {
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _wildsReplacementProvider = wildsReplacementProvider;
            _stickyIconsProvider = stickyIconsProvider;
            _iconValuesProvider = iconValuesProvider;
            _linkingFeatureProvider = linkingFeatureProvider;
        }

        public Slot442MaasSpinModel ConvertObject(Slot442MaasFreeSpinResponse obj)
        {
            var model = new Slot442MaasSpinModel();

            Map(obj, model);
            return model;
        }

        /// <summary>
        /// Map can also fill an existing target. In that case, any section missing from source
        /// (balance, sticky icons, milestones, linking, feature details) keeps the target's
        /// previous value instead of being cleared. Route, GameField, WinType and RandomFeature are
        /// dereferenced without null checks, so they must be present.
        /// </summary>
        public void Map(Slot442MaasFreeSpinResponse source, Slot442MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            // The reel count and every grid-based conversion below depend on this transposed grid,
            // so it must be set first.
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
            // Unlike the respin mapper, the win shown is the accumulated free spin win, not the
            // win of this spin. AccumulatedWin may be absent, in which case the win is 0, as in
            // the next lines.
            target.WinAmount = source.AccumulatedWin?.Value ?? 0;
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.None, true);

            // Missing counts map to 0; for example, a response with no FreeSpins section gives 0
            // of 0.
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            // Starts empty so that the model never holds null win lines when Combinations is
            // absent.
            target.WinLines = new List<Line>();

            if (source.Combinations != null)
            {
                // The reel count is written onto the DTO before conversion, so the win lines
                // converter sees the number of reels in the transposed grid; this changes the
                // source object.
                source.Combinations.ReelCount = target.ViewReels.Count;
                target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            }

            if (source.UserBalance != null)
            {
                target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            }

            target.RespinsWon = source.RespinsWon;
            // With no respins won, there is no mode (None, as the spin's and start's routes read it). If the first reward's mode id does not parse,
            // the mode is Green. First() requires at least one reward whenever RespinsWon is
            // present.
            target.RespinMode = source.RespinsWon?.Rewards.First().ModeId.ToString()
                .ParseValuedEnum(Slot442ReSpinMode.Green, true) ?? Slot442ReSpinMode.None;

            // Null lists become empty ones, so CreateModel always receives a list along with the
            // grid.
            target.IconValues = _iconValuesProvider.CreateModel(source.IconValues ?? new List<Slot442IconValueDto>(), target.ViewReels);
            target.InitialIconValues = _iconValuesProvider.CreateModel(source.InitialIconValues ?? new List<Slot442IconValueDto>(), target.ViewReels);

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
                target.LinkingFeature = _linkingFeatureProvider.CreateModel(source.LinkingFeature, target.ViewReels);
            }
            
            // A feature id that does not parse falls back to None, which skips all three branches
            // below.
            target.RandomFeatureType = source.RandomFeature.FeatureId.ToString().ParseValuedEnum(Slot442FeatureType.None, true);

            // Each branch reads its own response section without a null check, so the response
            // must carry that section whenever it names the feature. Only one branch can run,
            // because the type holds a single value.
            if (target.RandomFeatureType == Slot442FeatureType.ScatteredRandomWilds)
            {
                target.ScatteredRandomWilds = _wildsReplacementProvider.ConvertObject(source.WildsReplacement);
            }

            if (target.RandomFeatureType == Slot442FeatureType.SymbolReplacement)
            {
                target.LowToHighIconReplacementId = source.LowToHighIconReplacement.ToIconId;
            }

            if (target.RandomFeatureType == Slot442FeatureType.DoublePayingSymbols)
            {
                target.DoublePaySymbolId = source.DoublePaySymbol.IconId;
            }

        }
    }
}
