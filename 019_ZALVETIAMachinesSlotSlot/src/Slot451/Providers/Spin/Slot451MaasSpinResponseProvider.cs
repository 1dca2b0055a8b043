/*
 * Turns the internal spin model into the client SpinResponse, copying reels, wins and bet, and
 * deriving the free-spin start flag, the scatter flag and re-spin counters. Re-spin data can come
 * from two places, and a running re-spin counter overrides a fresh re-spin award because it is
 * applied second.
 */
using System.Linq;
using Evtero.Ext;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Providers.Spin
{
    public class Slot451MaasSpinResponseProvider : IProvider<Slot451MaasSpinModel, SpinResponse>
    {
        public SpinResponse ConvertObject(Slot451MaasSpinModel obj)
        {
            var spinResponse = new SpinResponse();
            Map(obj, spinResponse);
            return spinResponse;
        }
        
        public void Map(Slot451MaasSpinModel source, SpinResponse target)
        {
            // Async flows are fixed: level experience is always requested and extra win never is.
            target.AsyncFlows = new AsyncFlowModel()
            {
                LevelExperience = true,
                ExtraWin = false,
            };
            target.ViewReels = source.ViewReels;
            target.WinType = source.WinType.String();
            target.WinLines = source.WinLines;
            target.WinAmount = source.WinAmount;
            target.CollapsingWinAmount = source.CollapsingWinAmount;
            target.Bet = new()
            {
                Value = (int)source.Bet,
            };
            target.CurrentFreeSpins = source.CurrentFreeSpinCount;
            target.TotalFreeSpins = source.TotalFreeSpinCount;
            target.FreeSpinsAmount = source.FreeSpinAccumulatedWin;
            target.freeSpinModeId = source.FreeSpinsModeId;
            target.FreeSpins = new()
            {
                Count = source.CurrentFreeSpinCount,
                IsBegin = source.IsAnyFreeSpins &&
                          (source.CurrentFreeSpinCount == source.TotalFreeSpinCount || source.NewFreeSpinCount > 0),
            };
            target.IsScatter = source.NewFreeSpinCount > 0;
            target.Features = new();
            // Rewards must hold at least one entry; only the first reward's mode and amount are
            // used, and TotalReSpins is not set from it.
            if (source.RespinsWon != null)
            {
                target.ReSpinModeId = source.RespinsWon.Rewards[0].ModeId;
                target.ReSpinCount = source.RespinsWon.Rewards[0].Amount;
            }

            // Any() throws on a null Counters list, so a Respins block must carry one; only the
            // first counter is read.
            if (source.Respins != null && source.Respins.Counters.Any())
            {
                target.ReSpinModeId = source.Respins.Counters[0].Id;
                target.ReSpinCount = source.Respins.Counters[0].CurrentAmount;
                target.TotalReSpins = source.Respins.Counters[0].TotalAmount;
            }
        }
    }
}
