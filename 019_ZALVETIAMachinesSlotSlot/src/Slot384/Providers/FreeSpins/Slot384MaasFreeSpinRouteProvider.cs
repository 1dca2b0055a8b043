/*
 * Converts a Slot384 free-spin response into the spin model. It transposes the view reels, turns
 * combinations into win lines, and copies win, counter, balance and accumulated-win values.
 * FreeSpinMode is reset to -1, so the mode provider derives the mode from the reel count instead.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot384.Model;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins
{
    public class Slot384MaasFreeSpinRouteProvider : IProvider<Slot384MaasFreeSpinResponse, Slot384MaasSpinModel>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;
        private readonly ISlot384FreeSpinModeProvider _freeSpinModeProvider;

        public Slot384MaasFreeSpinRouteProvider(
            ViewReelsProvider reelsProvider,
            WinLinesProvider winLinesProvider,
            ISlot384FreeSpinModeProvider freeSpinModeProvider)
        {
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
            _freeSpinModeProvider = freeSpinModeProvider;
        }

        public Slot384MaasSpinModel ConvertObject(Slot384MaasFreeSpinResponse obj)
        {
            var result = new Slot384MaasSpinModel();
            Map(obj, result);
            return result;
        }

        public void Map(Slot384MaasFreeSpinResponse source, Slot384MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            target.ViewReels = ViewReelsExtensions.Transpose(_reelsProvider.ConvertObject(source.GameField));
            target.WinAmount = source.WinInfo.WinAmount;
            target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.None);
            // Missing free-spin, accumulated-win or won blocks default to 0.
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            target.WinLines = new();
            target.GameField = source.GameField;
            
            if (source.Combinations != null)
            {
                // ReelCount is set from the transposed view before the combinations are converted
                // to win lines. Without combinations, WinLines stays the empty list set above.
                source.Combinations.ReelCount = target.ViewReels.Count;
                target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            }
            
            if (source.UserBalance != null)
            {
                // Balance is overwritten only when the response carries one; when Map fills an
                // existing model, the earlier balance is kept.
                target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            }
            
            target.FreeSpinMode = -1;
        }
    }
}
