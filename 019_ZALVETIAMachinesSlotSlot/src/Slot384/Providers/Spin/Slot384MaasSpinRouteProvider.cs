/*
 * Maps a base-game spin response into the Slot384 spin model. Reels are converted and transposed,
 * combinations become win lines, and win, balance, bet and free-spin values are copied.
 * FreeSpinMode is reset to -1, and pick-bonus and milestone data are copied only when present.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot384.Model;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Providers.Spin
{
    public class Slot384MaasSpinRouteProvider : IProvider<Slot384MaasSpinResponse, Slot384MaasSpinModel>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;

        public Slot384MaasSpinRouteProvider(
            ViewReelsProvider reelsProvider,
            WinLinesProvider winLinesProvider)
        {
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
        }

        public Slot384MaasSpinModel ConvertObject(Slot384MaasSpinResponse obj)
        {
            var result = new Slot384MaasSpinModel();
            Map(obj, result);
            return result;
        }

        public void Map(Slot384MaasSpinResponse source, Slot384MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            target.GameField = source.GameField;
            target.ViewReels = ViewReelsExtensions.Transpose(_reelsProvider.ConvertObject(source.GameField));
            // ReelCount comes from the transposed view before the combinations are converted to
            // win lines.
            if (source.Combinations != null)
            {
                source.Combinations.ReelCount = target.ViewReels.Count;
            }

            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            target.WinAmount = source.WinInfo.WinAmount;
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.None);
            target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            target.AverageBet = source.AverageBet;
            target.Bet = source.Bet;
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // True only with a free-spins block and a positive total; a block with total 0 still
            // gives false.
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            // -1 tells the mode provider that no explicit mode was chosen.
            target.FreeSpinMode = -1;

            // Assigned only when present, so a reused target keeps its previous pick-bonus and
            // milestone values when the response lacks them.
            if (source.PickBonusData != null)
            {
                target.PickBonusData = source.PickBonusData;
            }

            if (source.MilestonesUpdate != null)
            {
                target.Milestones = source.MilestonesUpdate;
            }
        }
    }
}
