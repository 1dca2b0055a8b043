/*
 * Copies a Slot424 spin model into the core SpinResponse used for spin, free spin and respin
 * results. Along the way it adds fixed async flow flags, derives a free spin begin flag and picks
 * the respin counters.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.FreeSpins;
using Evtero.Ext;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;
using SpinResponse = ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Providers.Spin
{
    public class Slot424MaasSpinResponseProvider : IProvider<Slot424MaasSpinModel, SpinResponse>
    {
        public SpinResponse ConvertObject(Slot424MaasSpinModel obj)
        {
            var result = new SpinResponse();
            Map(obj, result);

            return result;
        }

        /// <summary>
        /// Map overwrites the listed fields of target and starts Features as an empty list.
        /// </summary>
        public void Map(Slot424MaasSpinModel source, SpinResponse target)
        {
            target.AsyncFlows = new AsyncFlowModel
            {
                LevelExperience = true,
                ExtraWin = false
            };
            
            target.ViewReels = source.ViewReels;
            target.WinType = source.WinType.String();
            target.WinLines = source.WinLines;
            target.WinAmount = source.WinAmount;
            target.CollapsingWinAmount = source.CollapsingWinAmount;
            
            target.Bet = new ReelsEngine.BaseGame.ReelNetAPI.Bet { Value = (int)source.Bet };
            
            target.CurrentFreeSpins = source.CurrentFreeSpinCount;
            target.TotalFreeSpins = source.TotalFreeSpinCount;
            target.FreeSpinsAmount = source.FreeSpinAccumulatedWin;
            // IsBegin is true only during free spins, and only while the count still equals its
            // total or new free spins were just awarded. For example, 10 of 10 gives true, while 7
            // of 10 with no new spins gives false.
            target.FreeSpins = new FreeSpin
            {
                Count = source.CurrentFreeSpinCount,
                IsBegin = source.IsAnyFreeSpins && (source.CurrentFreeSpinCount == source.TotalFreeSpinCount || source.NewFreeSpinCount > 0),
            };

            // Any newly awarded free spins mark the spin as a scatter hit.
            target.IsScatter = source.NewFreeSpinCount > 0;

            target.Features = new List<FeatureMessage>();
            
            // Respin counters on the model take priority: the first counter supplies both values,
            // and the early return skips the fallback below, so a field added after this block is
            // not set on that path.
            if (source.Respins is not null && source.Respins.Counters.Any())
            {
                target.ReSpinCount = source.Respins.Counters[0].CurrentAmount;
                target.TotalReSpins = source.Respins.Counters[0].TotalAmount;
                return;
            }

            target.ReSpinCount = source.ReSpinCount;
            target.TotalReSpins = source.ReSpinTotalAmount;
        }
    }
}
