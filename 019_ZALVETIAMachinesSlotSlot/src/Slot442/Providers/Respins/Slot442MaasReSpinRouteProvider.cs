/*
 * Converts a re-spin server response into the same spin model that the free spin route fills.
 * After conversion and transposing, the grid goes through a re-spin modifier built from the sticky
 * icons replacement config and the reel engine helper. Every later step that reads the grid (reel
 * count, icon values, linking, credit upgrades) sees the modified grid. Optional sections are
 * copied only when present, and random feature fields are not set here.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using Evtero.Ext;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Providers.Respins
{
    public class Slot442MaasReSpinRouteProvider : IProvider<Slot442MaasReSpinResponse, Slot442MaasSpinModel>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly Slot355NewStickyIconsProvider _stickyIconsProvider;
        private readonly Slot355PreviousStickyIconsProvider _previousStickyIconsProvider;
        private readonly Slot442IconValuesProvider _iconValuesProvider;
        private readonly Slot442LinkingFeatureProvider _linkingFeatureProvider;
        private readonly Slot442CreditUpgradesProvider _creditUpgradesFeatureProvider;
        private readonly IMultiReelEngineHelper _reelEngineHelper;
        private readonly Slot442MainConfig _mainConfig;

        public Slot442MaasReSpinRouteProvider(ViewReelsProvider reelsProvider,
            WinLinesProvider winLinesProvider,
            Slot355NewStickyIconsProvider stickyIconsProvider,
            Slot355PreviousStickyIconsProvider previousStickyIconsProvider,
            Slot442IconValuesProvider iconValuesProvider,
            IMultiReelEngineHelper reelEngineHelper,
            Slot442MainConfig mainConfig,
            Slot442LinkingFeatureProvider linkingFeatureProvider,
            Slot442CreditUpgradesProvider creditUpgradesFeatureProvider)
        {
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _stickyIconsProvider = stickyIconsProvider;
            _previousStickyIconsProvider = previousStickyIconsProvider;
            _iconValuesProvider = iconValuesProvider;
            _reelEngineHelper = reelEngineHelper;
            _mainConfig = mainConfig;
            _linkingFeatureProvider = linkingFeatureProvider;
            _creditUpgradesFeatureProvider = creditUpgradesFeatureProvider;
        }

        public Slot442MaasSpinModel ConvertObject(Slot442MaasReSpinResponse obj)
        {
            var model = new Slot442MaasSpinModel();

            Map(obj, model);

            return model;
        }

        /// <summary>
        /// Route, GameField, WinInfo and WinType are read without null checks. As with the free
        /// spin route, when mapping onto an existing target, sections absent from source leave the
        /// earlier values in place.
        /// </summary>
        public void Map(Slot442MaasReSpinResponse source, Slot442MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
            // Must run before anything else reads ViewReels; moving it later would feed unmodified
            // icons to the reel count, icon value, linking and credit upgrade conversions.
            target.ViewReels.ApplyModifier(new Slot442RespinViewReelsModifier(_mainConfig.StickyConfig.StickyIconsReplacement, _reelEngineHelper));


            // Unlike the free spin route, this is the win from this response's WinInfo. The
            // accumulated win goes to separate fields below, with 0 when AccumulatedWin is
            // missing.
            target.WinAmount = source.WinInfo.WinAmount;
            target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            // The re-spins' end popup reads the round's win under this name.
            target.ReSpinAccumulatedWin = source.AccumulatedWin;
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.None, true);

            target.WinLines = new List<Line>();

            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // True only with a FreeSpins section and a positive total; a re-spin outside free
            // spins, or a total of 0, gives false.
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            // Copied as given; the free spin route leaves this field unset.
            target.AverageBetInfo = source.AverageBetInfo;

            if (source.UserBalance != null)
            {
                target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            }   
            if (source.Combinations != null)
            {
                source.Combinations.ReelCount = target.ViewReels.Count;
                target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            }

            // The re-spin data is passed through unchanged, unlike the free spin route, which
            // derives a mode from RespinsWon.
            target.Respins = source.Respins;

            target.IconValues = _iconValuesProvider.CreateModel(source.IconValues ?? new List<Slot442IconValueDto>(), target.ViewReels);
            target.InitialIconValues = _iconValuesProvider.CreateModel(source.InitialIconValues ?? new List<Slot442IconValueDto>(), target.ViewReels);

            if (source.NewStickyIcons != null)
            {
                target.NewStickyIcons = _stickyIconsProvider.ConvertObject(source.NewStickyIcons);
            }

            // Only this route maps previous sticky icons alongside the new ones.
            if (source.PreviousStickyIcons != null)
            {
                target.PreviousStickyIcons = _previousStickyIconsProvider.ConvertObject(source.PreviousStickyIcons);
            }

            if (source.LinkingFeature != null)
            {
                target.LinkingFeature = _linkingFeatureProvider.CreateModel(source.LinkingFeature, target.ViewReels);
            }
            // Credit upgrades are converted against the modified grid, like the linking feature
            // above.
            if (source.CreditUpgrades != null)
            {
                target.CreditUpgrades = _creditUpgradesFeatureProvider.CreateModel(source.CreditUpgrades, target.ViewReels);
                
            }
            // Milestones arrive here as a reset and are stored apart from the milestone update
            // that the free spin route writes.
            if (source.MilestonesReset != null)
            {
                target.MilestonesReset = source.MilestonesReset;
            }
        }
    }
}
