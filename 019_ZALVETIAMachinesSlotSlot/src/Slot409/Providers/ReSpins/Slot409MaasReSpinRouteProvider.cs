/*
 * Converts a re-spin response into the shared spin model. Map copies the scalar values first, then
 * builds ViewReels by converting the game field and transposing it. Later steps depend on that
 * transposed grid: the combinations take their reel count from it, chest rewards and multipliers
 * are converted against it, and the reels modifier adjusts it when free spins are present.
 * Optional sections of the response are mapped only when present, so the matching model fields are
 * otherwise left as they were. ConvertObject only wraps Map with a fresh model.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.ViewReels;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Convertors;
using Evtero.Ext;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Providers.ReSpins
{
    public class Slot409MaasReSpinRouteProvider : IProvider<Slot409MaasReSpinResponse, Slot409MaasSpinModel>
    {
        private readonly Slot409ReSpinsCounterConvertor _reSpinsCounterConvertor;
        private readonly Slot409ChestConvertor _chestConvertor;
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly Slot409MultipliersConvertor _multipliersConvertor;
        private readonly ISlot409ViewReelsModifier _viewReelsModifier;
        private readonly Slot409BowlConvertor _bowlConvertor;

        public Slot409MaasReSpinRouteProvider(
            Slot409ReSpinsCounterConvertor reSpinsCounterConvertor,
            Slot409ChestConvertor chestConvertor,
            ViewReelsProvider reelsProvider,
            WinLinesProvider winLinesProvider,
            Slot409MultipliersConvertor multipliersConvertor,
            ISlot409ViewReelsModifier viewReelsModifier,
            Slot409BowlConvertor bowlConvertor)
        {
            _reSpinsCounterConvertor = reSpinsCounterConvertor;
            _chestConvertor = chestConvertor;
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _multipliersConvertor = multipliersConvertor;
            _viewReelsModifier = viewReelsModifier;
            _bowlConvertor = bowlConvertor;
        }

        public Slot409MaasSpinModel ConvertObject(Slot409MaasReSpinResponse obj)
        {
            var result = new Slot409MaasSpinModel();
            Map(obj, result);
            return result;
        }

        public void Map(Slot409MaasReSpinResponse source, Slot409MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            target.CollectedWinSum = source.CollectedWinSum;
            // A missing accumulated win counts as 0, so the sum on the next line falls back to
            // CollectedWinSum alone; for example, collected 500 with no AccumulatedWin gives
            // ReSpinsFreeSpinsWinAmount 500.
            target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            target.ReSpinsFreeSpinsWinAmount = target.CollectedWinSum + target.FreeSpinAccumulatedWin;
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // The grid is transposed here, once; the ReelCount, chest and multiplier steps below
            // all read this orientation, so they must run after this line.
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
            
            if (source.WinInfo != null)
            {
                target.WinAmount = source.WinInfo.WinAmount;
            }

            if (source.Milestones != null)
            {
                target.MilestonesModel = _bowlConvertor.Convert(source.Milestones);
            }

            if (source.WinType != null)
            {
                // REGULAR is passed as the fallback value for parsing the win type string.
                target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.REGULAR);
            }
            
            if (source.UserBalance != null)
            {
                target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            }

            // WinLines starts as an empty list so that it is non-null even when no combinations
            // arrive.
            target.WinLines = new List<Line>();

            // The counter convertor writes the re-spin counters straight into target instead of
            // returning them.
            _reSpinsCounterConvertor.Convert(source.ReSpins, target);
            target.RespinMode = source.RespinMode?.Id ?? 0;
            if (source.Combinations != null)
            {
                // The incoming DTO is changed here: it is given the transposed grid's Count so the
                // win-line conversion works with that reel count.
                source.Combinations.ReelCount = target.ViewReels.Count;
                target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            }

            if (source.ChestRewards != null)
            {
                target.ChestRewards = _chestConvertor.Convert(source.ChestRewards, target.ViewReels);
            }

            if (source.Multipliers != null)
            {
                target.Multipliers = _multipliersConvertor.Convert(source.Multipliers, target.ViewReels);
            }
            
            // Only the first social jackpot entry is kept; a null or empty list leaves
            // SocialJackpot unassigned.
            if (source.SocialJackpot != null && !source.SocialJackpot.SocialJackpots.IsNullOrEmpty())
            {
                target.SocialJackpot = source.SocialJackpot.SocialJackpots.FirstOrDefault();
            }

            // A positive total free-spin count means the re-spin runs inside free spins, so the
            // reels are adjusted in place; mode 2, for example, passes false for single-grid.
            if (target.TotalFreeSpinCount > 0)
            {
                _viewReelsModifier.UpdateViewReelsForRegularRsFromFs(target.ViewReels, IsSingleGridMode(target.RespinMode));
            }
        }

        /// <summary>
        /// A missing RespinMode was mapped to 0 above, so an absent mode counts as single-grid.
        /// </summary>
        private bool IsSingleGridMode(int rsModeId) => rsModeId == 0 || rsModeId == 1;
    }
}
