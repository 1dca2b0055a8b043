/*
 * Builds the re-spin stop sequence. Every engine's stop chain runs in parallel with a 50 passed as
 * the stagger delay. After all of them finish, the re-spin indicator is set to the response's
 * count. An engine stops its reels on the response's sub-view symbols unless its cell was already
 * sticky before this response.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.ActionProviders;

public class Slot424ReSpinSlotStopActionProvider : ISlotActionProvider
{
    private readonly IMultiReelEngine _multiReelEngine;
    private readonly IMultiEngineResponseHolder _responseHolder;
    private readonly IReelSoundModel _soundModel;
    private readonly Slot424ReelEngineHelper _reelEngineHelper;
    private readonly Slot424RespinStickyIconsHolder _stickyIconsHolder;
    private readonly IResponseProvider<Slot424MaasSpinModel> _responseProvider;
    private readonly ICustomReSpinsIndicatorController _reSpinCounterController;
    private readonly IResponseProvider<SpinResponse> _spinResponse;

    public Slot424ReSpinSlotStopActionProvider(
        IMultiReelEngine multiReelEngine,
        IMultiEngineResponseHolder responseHolder,
        IReelSoundModel soundModel,
        Slot424ReelEngineHelper reelEngineHelper,
        Slot424RespinStickyIconsHolder stickyIconsHolder,
        IResponseProvider<Slot424MaasSpinModel> responseProvider,
        ICustomReSpinsIndicatorController reSpinCounterController,
        IResponseProvider<SpinResponse> spinResponse)
    {
        _multiReelEngine = multiReelEngine;
        _responseHolder = responseHolder;
        _soundModel = soundModel;
        _reelEngineHelper = reelEngineHelper;
        _stickyIconsHolder = stickyIconsHolder;
        _responseProvider = responseProvider;
        _reSpinCounterController = reSpinCounterController;
        _spinResponse = spinResponse;
    }

    public AbstractIntervalAction GetAction()
    {
        // The indicator update runs only after every engine has stopped. It shows the full count,
        // where the start showed the count minus one.
        return new SeriesAction(MultiEngineUtils.CreateAllEnginesParallelActionWithDelay(_multiReelEngine.ReelEngines, GetSlotStopAction, 50),
            new FuncIntervalAction(() =>
            {
                _reSpinCounterController.UpdateIndicator(_spinResponse.Current.ReSpinCount);
            }, true));
    }

    private AbstractIntervalAction GetSlotStopAction(int engineIndex)
    {
        // The stop sound is added once per engine. Each listed reel then stops on
        // SubViewReels[engineIndex][reelIndex], and the chain waits for that reel to settle.
        return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel)
            .AddReelStopSound()
            .AddMultipleReelsStopAction(
                GetStopReels(engineIndex),
                (sb, reelIndex) => sb.AddReelStop(_responseHolder.SubViewReels[engineIndex][reelIndex])
                    .AddWaitReelStop())
            .Build();
    }

    /// <summary>
    /// Returns all reel indexes of the engine, or none if its cell counts as previously sticky.
    /// </summary>
    private int[] GetStopReels(int engineIndex)
    {
        var result = new List<int>();
        var engine = _multiReelEngine.ReelEngines[engineIndex];
        var lineIndex = _reelEngineHelper.GetLineIndexForEngine(engineIndex);
        var reelIndex = _reelEngineHelper.GetReelIndexForEngine(engineIndex);
        var lastResposnseStickies = new HashSet<Point>(_stickyIconsHolder.GetStickyIcons());
        
        if(_responseProvider.Current.NewStickyIcons != null)
        {
            // Removing this response's new sticky positions leaves only the cells that were sticky
            // before it. A cell listed in NewStickyIcons is therefore stopped even if the holder
            // already contains it. For example, holder {(0,0),(1,2)} with new {(1,2)} stops the
            // engine at (1,2) but not the one at (0,0).
            lastResposnseStickies.ExceptWith(new List<Point>(_responseProvider.Current.NewStickyIcons.Positions));
        }
        
        // A null NewStickyIcons skips the removal, so every cell in the holder is treated as
        // previously sticky.
        if(!lastResposnseStickies.Contains(new Point(reelIndex, lineIndex)))
        {
            for (int i = 0; i < engine.ReelConfig.ReelCount; i++)
            {
                result.Add(i);
            }
        }

        return result.ToArray();
    }
}
