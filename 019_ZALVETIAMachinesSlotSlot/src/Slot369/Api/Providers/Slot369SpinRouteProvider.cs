/*
 * Converts every spin answer in two stages: Map from the response fills the spin model, and Map
 * from the model fills the spin response the machine plays. The first stage transposes the field
 * and gives the combinations its outer count before the win lines are built. The second stage
 * derives the free-spin start, scatter and bonus flags from the model's counts and next route.
 * Missing win info, balance, free spins and accumulated win count as zero, but Route and GameField
 * must be present.
 */
using System.Collections.Generic;
using Evtero.Ext;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Model;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api.Providers
{
    /// <summary>
    /// A spin's, free spin's or wheel spin's answer read into the spin model (the field turned reel by reel), and the model
    /// as the spin response the machine plays (a wheel to spin makes it a bonus).
    /// </summary>
    public class Slot369SpinRouteProvider : IProvider<Slot369MaasSpinResponse, Slot369MaasSpinModel>, IProvider<Slot369MaasSpinModel, SpinResponse>
    {
        private readonly ViewReelsProvider _reelsProvider;
        private readonly WinLinesProvider _winLinesProvider;

        public Slot369SpinRouteProvider(ViewReelsProvider reelsProvider, WinLinesProvider winLinesProvider)
        {
            _reelsProvider = reelsProvider;
            _winLinesProvider = winLinesProvider;
        }

        public Slot369MaasSpinModel ConvertObject(Slot369MaasSpinResponse obj)
        {
            var target = new Slot369MaasSpinModel();
            Map(obj, target);
            return target;
        }

        public void Map(Slot369MaasSpinResponse source, Slot369MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            // Transposed after the reel provider converts it, so ViewReels.Count below is the
            // outer count of the transposed field.
            target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
            if (source.Combinations != null)
            {
                // Set on the response object before the win lines are built, so the lines provider
                // sees the field's count; skipped when there are no combinations.
                source.Combinations.ReelCount = target.ViewReels.Count;
            }

            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            target.WinAmount = source.WinInfo?.WinAmount ?? 0;
            target.WinType = source.WinType?.WinType;
            target.BalanceInCoins = source.UserBalance?.BalanceInCoins ?? 0;
            target.Bet = source.Bet;
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            // Counts only the free spins won on this spin; it drives the scatter and free-spin
            // start flags in the second stage.
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            target.FreeSpinsAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            target.Wheel = source.Wheel;
        }

        public SpinResponse ConvertObject(Slot369MaasSpinModel obj)
        {
            var target = new SpinResponse();
            Map(obj, target);
            return target;
        }

        public void Map(Slot369MaasSpinModel source, SpinResponse target)
        {
            target.AsyncFlows = new AsyncFlowModel { LevelExperience = true, ExtraWin = false };
            target.ViewReels = source.ViewReels;
            target.WinType = source.WinType;
            target.WinLines = source.WinLines;
            target.WinAmount = source.WinAmount;
            target.Bet = new ReelsEngine.BaseGame.ReelNetAPI.Bet { Value = (int)source.Bet };
            target.CurrentFreeSpins = source.CurrentFreeSpinCount;
            target.TotalFreeSpins = source.TotalFreeSpinCount;
            target.FreeSpinsAmount = source.FreeSpinsAccumulatedWin;
            target.FreeSpins = new FreeSpin
            {
                Count = source.CurrentFreeSpinCount,
                IsBegin = source.TotalFreeSpinCount > 0 && (source.CurrentFreeSpinCount == source.TotalFreeSpinCount || source.NewFreeSpinCount > 0)
            };
            // Any free spins won on this spin mark it as a scatter hit.
            target.IsScatter = source.NewFreeSpinCount > 0;
            target.Features = new List<FeatureMessage>();
            // A next route of the wheel spin marks the response as a bonus, so the wheel route
            // follows.
            target.IsBonus = source.NextRoute == Configurations.Slot369MaasRequestConfiguration.WheelSpinRoute;
        }
    }
}
