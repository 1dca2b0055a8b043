/*
 * Builds the outgoing SpinResponse from a spin model. Reels, wins, bet and free-spin counters are
 * copied across, and the begin, scatter and bonus flags are derived from the model's counts and
 * wheel.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using Evtero.Ext;
using FeatureMessage = ReelsEngine.BaseGame.ReelNetAPI.FeatureMessage;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Spin;

public class Slot450MaasSpinResponseProvider : IProvider<Slot450MaasSpinModel, SpinResponse>
{
    public SpinResponse ConvertObject(Slot450MaasSpinModel obj)
    {
        var target = new SpinResponse();
        Map(obj, target);
        return target;
    }

    public void Map(Slot450MaasSpinModel source, SpinResponse target)
    {
        // Every response gets the same async flow settings: level experience on and extra win off.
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
        target.Bet = new ReelsEngine.BaseGame.ReelNetAPI.Bet
        {
            Value = (int)source.Bet
        };

        target.CurrentFreeSpins = source.CurrentFreeSpinCount;
        target.TotalFreeSpins = source.TotalFreeSpinCount;
        target.FreeSpinsAmount = source.FreeSpinAccumulatedWin;
        // IsBegin needs free spins to be active and either a full counter or newly won spins.
        // Current 10 of 10 gives true. Current 7 of 10 with 0 new gives false. Current 7 of 10
        // with 3 new gives true.
        target.FreeSpins = new FreeSpin
        {
            Count = source.CurrentFreeSpinCount,
            IsBegin = source.IsAnyFreeSpins
                      && (source.CurrentFreeSpinCount == source.TotalFreeSpinCount || source.NewFreeSpinCount > 0)
        };
        target.IsScatter = source.NewFreeSpinCount > 0;

        // Features is always an empty list. IsBonus is true only when the model carries a wheel.
        target.Features = new List<FeatureMessage>();
        target.IsBonus = source.Wheel != null;
    }
}
