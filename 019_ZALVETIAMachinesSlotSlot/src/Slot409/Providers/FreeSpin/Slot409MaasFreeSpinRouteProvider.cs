/*
 * Fills a spin model from a free spin answer. It converts the game field to view reels, then
 * derives win lines, wins, counts, milestones and re-spin counters. Optional parts are read only
 * when present: bowl replacements, chests and multipliers. Order matters in two places. The DTO's
 * reel count is set before win lines are converted. Replacements are written back into the view
 * reels before chests read icon ids from them.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Convertors;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Providers.FreeSpin
{
    /// <summary>
    /// Builds the spin model from a free spin answer, read as a spin's is (Slot409MaasSpinRouteProvider), with the
    /// free spins' accumulated win.
    /// </summary>
    public class Slot409MaasFreeSpinRouteProvider : IProvider<Slot409MaasFreeSpinResponse, Slot409MaasSpinModel>
    {
        private readonly ISlotMysteryIconProvider _slotMysteryIconProvider;
        private readonly Slot409ReSpinsCounterConvertor _spinsCounterConvertor;
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly Slot409BowlConvertor _bowlConvertor;
        private readonly Slot409ChestConvertor _chestConvertor;
        private readonly Slot409MultipliersConvertor _multipliersConvertor;

        public Slot409MaasFreeSpinRouteProvider(
            Slot409ReSpinsCounterConvertor spinsCounterConvertor,
            ViewReelsProvider reelsProvider,
            WinLinesProvider winLinesProvider,
            Slot409BowlConvertor bowlConvertor,
            Slot409ChestConvertor chestConvertor,
            ISlotMysteryIconProvider slotMysteryIconProvider,
            Slot409MultipliersConvertor multipliersConvertor)
        {
            _spinsCounterConvertor = spinsCounterConvertor;
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _bowlConvertor = bowlConvertor;
            _chestConvertor = chestConvertor;
            _slotMysteryIconProvider = slotMysteryIconProvider;
            _multipliersConvertor = multipliersConvertor;
        }

        public Slot409MaasSpinModel ConvertObject(Slot409MaasFreeSpinResponse obj)
        {
            var result = new Slot409MaasSpinModel();
            Map(obj, result);
            return result;
        }

        public void Map(Slot409MaasFreeSpinResponse source, Slot409MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            // The provider's field is transposed; every later reel count and cell lookup uses this
            // orientation.
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();

            if (source.Combinations != null)
            {
                // Changes the answer's DTO so the win lines converter sees the reel count of the
                // transposed reels; it must come before the next line.
                source.Combinations.ReelCount = target.ViewReels.Count;
            }

            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            target.WinAmount = source.WinInfo.WinAmount;
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.REGULAR);
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            target.CollectedWinSum = source.CollectedWinSum;
            target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            // CollectedWinSum 200 with an accumulated win of 50 gives 250.
            target.ReSpinsFreeSpinsWinAmount = target.CollectedWinSum + target.FreeSpinAccumulatedWin;
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // True only when the free spins block exists and its total is above zero.
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            target.MilestonesModel = _bowlConvertor.Convert(source.Milestones);
            // The target acts as the counters holder, so this also sets its re-spin count and
            // total.
            _spinsCounterConvertor.Convert(source.ReSpins, target);
            // A missing mode becomes 0, which counts as a single grid below.
            target.RespinMode = source.RespinMode?.Id ?? 0;

            if (source.BowlReplacements != null)
            {
                target.MysteryIconReplacements = _slotMysteryIconProvider.Convert(source.BowlReplacements);

                // Only when the next route is "reSpin": each replaced cell in ViewReels goes back
                // to its FromIconId, so the chests read below see those ids.
                if (target.NextRoute == "reSpin")
                {
                    foreach (var iconReplacement in target.MysteryIconReplacements.IconReplacements)
                    {
                        var iconIndex = new IconIndex(iconReplacement.Position.X, iconReplacement.Position.Y,
                            iconReplacement.FromIconId, true);
                        target.ViewReels.ReplaceIcon(iconIndex, iconReplacement.FromIconId);
                    }
                }
            }

            if (source.ChestRewards != null)
            {
                target.ChestRewards = _chestConvertor.Convert(source.ChestRewards, target.ViewReels);
            }

            if (source.Multipliers != null)
            {
                // Modes 0 and 1 index ViewReels directly; any other mode indexes the reels given
                // by ExtendGameFields(2).
                var viewReels = IsSingleGridMode(target.RespinMode) ? target.ViewReels : target.ViewReels.ExtendGameFields(2);
                target.Multipliers = _multipliersConvertor.Convert(source.Multipliers, viewReels);
            }
        }

        private bool IsSingleGridMode(int rsModeId) => rsModeId == 0 || rsModeId == 1;
    }
}
