/*
 * Converts a re-spin response into the shared spin model. Reels are converted and transposed
 * first, because the reel count of that grid is written into the combinations before win lines are
 * built from them. Free-spin counts, balance and win lines are optional in the response and fall
 * back to zero, the target's existing value or an empty list.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Providers.Respins
{
    public class Slot451MaasReSpinRouteProvider : IProvider<Slot451MaasReSpinResponse, Slot451MaasSpinModel>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;

        public Slot451MaasReSpinRouteProvider(ViewReelsProvider reelsProvider, WinLinesProvider winLinesProvider)
        {
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
        }

        public Slot451MaasSpinModel ConvertObject(Slot451MaasReSpinResponse obj)
        {
            var model = new Slot451MaasSpinModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot451MaasReSpinResponse source, Slot451MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            target.ViewReels = _reelsProvider
                .ConvertObject(source.GameField).Transpose();
            // ReSpinAccumulatedWin is dereferenced without a null check here, so it must be
            // present; a missing AccumulatedWin gives 0, as on the line below.
            target.WinAmount = source.AccumulatedWin?.Value ?? 0;
            target.CollapsingWinAmount = source.ReSpinAccumulatedWin.Value;
            target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            // An unparsable or empty win-type string falls back to ExtraWinType.None.
            target.WinType = source.WinType.WinType.ParseValuedEnum<ExtraWinType>(ExtraWinType.None, true);
            target.WinLines = new();
            target.ReSpinAccumulatedWin = source.ReSpinAccumulatedWin;
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // Needs both a FreeSpins block and a positive total; a block whose total is 0 gives
            // false.
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            // Without a user balance, BalanceInCoins keeps the target's existing value, which for
            // ConvertObject is the model's default.
            if (source.UserBalance != null)
                target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            if (source.Combinations != null) {
                // This writes into the source DTO and must come before ConvertObject, which reads
                // the combinations with this reel count; when Combinations is null, WinLines stays
                // the empty list set above.
                source.Combinations.ReelCount = target.ViewReels.Count;
                target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            }
            target.Respins = source.Respins;
            target.SocialJackpot = source.SocialJackpot;
        }
    }
}
