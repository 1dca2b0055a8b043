/*
 * Builds the re-spin start sequence for a multi-engine grid in which each engine is one cell. An
 * optional delay comes first, then every engine's start chain runs in parallel with an update of
 * the re-spin indicator. Each engine's chain clears its lines, may enable the social jackpot
 * anticipation, and starts its reels only if its cell holds no sticky icon. The reels spin up to a
 * fixed speed using the acceleration duration from the engine's config.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.ActionProviders;

public partial class Slot424ReSpinSlotStartActionProvider : ISlotActionProvider
{
    /// <summary>
    /// Target speed passed to every reel's start spin, whatever the engine's config.
    /// </summary>
    private const int SpinSpeed = 2000;
    /// <summary>
    /// Only compared for equality with the response's re-spin count to decide whether the start
    /// waits first.
    /// </summary>
    private const int MaxReSpinCount = 3;
    private const int Delay = 500;
    private const int SmallDelay = 50;
    /// <summary>
    /// Sticky-icon count that triggers the jackpot anticipation is one less than this value, so 19.
    /// </summary>
    private const int GridCells = 20;
    
    private readonly IMultiReelEngine _multiReelEngine;
    private readonly IReelSoundModel _soundModel;
    private readonly IMultiEngineReelsLinesObject _linesObject;
    private readonly IMultiGameConfig _gameConfig;
    
    private readonly IResponseProvider<SpinResponse> _spinResponse;
    
    private readonly ICustomReSpinsIndicatorController _reSpinCounterController;
    private readonly ISocialJackpotItemAnticipationController _socialJackpotController;
    
    private readonly Slot424ReelEngineHelper _reelEngineHelper;
    private readonly Slot424RespinStickyIconsHolder _stickyIconsHolder;
    private readonly IStickyIconController _stickyIconController;
    private readonly Slot424EngineActivator _slot424EngineActivator;

    public Slot424ReSpinSlotStartActionProvider(
        IMultiReelEngine multiReelEngine,
        IReelSoundModel soundModel,
        IMultiEngineReelsLinesObject linesObject,
        IMultiGameConfig gameConfig,
        ICustomReSpinsIndicatorController reSpinCounterController,
        IResponseProvider<SpinResponse> spinResponse,
        ISocialJackpotItemAnticipationController socialJackpotController,
        Slot424ReelEngineHelper reelEngineHelper,
        Slot424RespinStickyIconsHolder stickyIconsHolder,
        IStickyIconController stickyIconController,
        Slot424EngineActivator slot424EngineActivator)
    {
        _multiReelEngine = multiReelEngine;
        _soundModel = soundModel;
        _linesObject = linesObject;
        _gameConfig = gameConfig;
        _reSpinCounterController = reSpinCounterController;
        _spinResponse = spinResponse;
        _socialJackpotController = socialJackpotController;
        _reelEngineHelper = reelEngineHelper;
        _stickyIconsHolder = stickyIconsHolder;
        _stickyIconController = stickyIconController;
        _slot424EngineActivator = slot424EngineActivator;
    }

    public AbstractIntervalAction GetAction()
    {
        // The delay applies only on an exact match: a count of 3 waits 500 ms, while 2 or 1 starts
        // at once.
        var delay = _spinResponse.Current.ReSpinCount == MaxReSpinCount ? Delay : 0;
        
        return new SeriesAction(
            new DelayAction(delay),
            new ParallelInterval(
                
                MultiEngineUtils.CreateAllEnginesParallelActionWithDelay(
                    _multiReelEngine.ReelEngines, 
                    GetSingleEngineAction),
                
                new FuncIntervalAction(() =>
                {
                    // Shows the count minus one while the reels spin, so a count of 3 displays 2.
                    // The stop provider later shows the full count.
                    _reSpinCounterController.UpdateIndicator(_spinResponse.Current.ReSpinCount - 1);
                }, true)));
    }

    /// <summary>
    /// Builds one engine's start chain. Its config is picked by engine index, or by engine size for
    /// indexes past 19.
    /// </summary>
    private AbstractIntervalAction GetSingleEngineAction(int engineIndex)
    {
        var configIndex = engineIndex;
        // Engines 0 to 19 use the config at their own index. A higher index maps its size through
        // 6 - size, so a size of 2 reads config 4.
        if (engineIndex > 19)
        {
            var engineSize = _reelEngineHelper.GetEngineSizeByIndex(engineIndex);
            configIndex = 6 - engineSize;
        }

        // Steps run in the order they are added: clear lines, run the anticipation check, then
        // start the chosen reels.
        var slotStartActionBuilder = new SlotStartActionBuilder(
                _multiReelEngine.ReelEngines[engineIndex],
                _soundModel,
                _linesObject.MultiLinesRenderObjects[engineIndex],
                _gameConfig.GameConfigs[configIndex].RegularSpinConfig)
            .AddClearLines()
            .AddCustom(GetJackpotPanelAnticipationAction())
            .AddExactReelsStart(GetStartingReels(engineIndex), (b, i) =>
            {
                // Each started reel accelerates over the config's duration to SpinSpeed, and its
                // chain waits until the reel reaches speed.
                b.AddStartSpin(_gameConfig.GameConfigs[configIndex].RegularSpinConfig.AccelerationDuration, SpinSpeed)
                    .AddWaitReelAccelerated();
            });

        var action = slotStartActionBuilder.Build();
        
        return new ParallelInterval(action); 
    }

    /// <summary>
    /// The social jackpot's panel starts its anticipation as a re-spin starts with the sticky icons one short of the
    /// 20 cells of the grid (engines 0 to 19); the end of the re-spins turns it off. The threshold is invented, one
    /// short of the grid as 409's panel counts.
    /// </summary>
    private AbstractIntervalAction GetJackpotPanelAnticipationAction()
    {
        return new FuncIntervalAction(() =>
        {
            // This check sits in every engine's chain, so Enable is called once for each engine
            // that runs it while the count is 19.
            if (_stickyIconsHolder.GetStickyIcons().Count == GridCells - 1)
            {
                _socialJackpotController.Enable();
            }
        }, true);
    }

    /// <summary>
    /// Returns either every reel index of the engine or none: a cell holding a sticky icon keeps
    /// all its reels still.
    /// </summary>
    private int[] GetStartingReels(int engineIndex)
    {
        var result = new List<int>();
        var engine = _multiReelEngine.ReelEngines[engineIndex];
        var lineIndex = _reelEngineHelper.GetLineIndexForEngine(engineIndex);
        var reelIndex = _reelEngineHelper.GetReelIndexForEngine(engineIndex);
        
        // The cell is looked up as Point(reel, line), so x is the reel index and y is the line
        // index.
        if (!_stickyIconsHolder.ContainsSticky(new Point(reelIndex, lineIndex)))
        {
            for (var i = 0; i < engine.ReelConfig.ReelCount; i++)
            {
                result.Add(i);
            }
        }
        
        return result.ToArray();
    }
}
