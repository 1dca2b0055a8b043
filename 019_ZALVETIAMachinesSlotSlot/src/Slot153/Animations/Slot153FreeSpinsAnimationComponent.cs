/*
 * Builds the reel-stop animation for free spins. It plays every active engine's stop at once
 * instead of one engine after another. Before building the actions it scans every active engine
 * and reel and asks the landing animators for their delays. It keeps the largest delay per reel
 * position and hands that one array to every engine's Slot153SlotStopAction. As a result, reel r
 * lands at the same moment on every engine. The landing animators are prepared from the stop
 * response before the delays are read.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using System.Collections.ObjectModel;
using ZALVETIA.Machines.Slot.Slot.Slot153.Animations.Actions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.Animations
{
  internal class Slot153FreeSpinsAnimationComponent : MultiEngineFreeSpinAnimationComponent
  {
    private readonly Slot153Config _slotConfig;
    private readonly ILandingAnimator[] _landingAnimators;

    public Slot153FreeSpinsAnimationComponent(Slot153Config slotConfig, ILandingAnimator[] landingAnimators)
    {
      _slotConfig = slotConfig;
      _landingAnimators = landingAnimators;
    }

    /// <summary>
    /// Returns a parallel action of per-engine stops for active engines only, or an empty action
    /// when no engine is active.
    /// </summary>
    private AbstractIntervalAction CreateActicipationAllEnginesParallelAction(IReadOnlyList<ReelEngine> engines,
                                                                    ReadOnlyCollection<IGameConfig> gameConfigs, 
                                                                    int reelCount, Func<int, int[], AbstractIntervalAction> singleEngineFunc)
    {
      // Starts at zero, so a reel whose animators report only zero or negative delays keeps a
      // delay of 0.
      int[] maxDelays = new int[reelCount];
      var needToPlayFuncs = new System.Collections.Generic.List<AbstractIntervalAction>();

      for (int i = 0; i < engines.Count; i++)
      {
        if (!engines[i].Active)
          continue;

        for (int reel = 0; reel < reelCount; reel++)
        {
          // Takes the largest delay any animator reports for this engine and reel; Enumerable.Max
          // throws on an empty sequence, so at least one landing animator is needed once any
          // engine is active. Example: for reel 2, engine 0 gives 300 and engine 1 gives 500, so
          // maxDelays[2] ends at 500.
          int delay = _landingAnimators.Max(x => x.GetDelayForReel(i, reel));
          if (delay > maxDelays[reel])
            maxDelays[reel] = delay;
        }
      }

      // The second pass runs only after every active engine has been scanned, so each engine
      // receives the finished maximum delays rather than a partial array.
      for (int i = 0; i < engines.Count; i++)
      {
        if (!engines[i].Active)
          continue;

        needToPlayFuncs.Add(singleEngineFunc.Invoke(i, maxDelays));
      }

      // An EmptyIntervalAction stands in when every engine is inactive, so callers always get an
      // action to run.
      return needToPlayFuncs.Count > 0 ? (AbstractIntervalAction)new ParallelInterval(needToPlayFuncs) : new EmptyIntervalAction();
    }

    protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
    {
      // Must happen before the delays are queried, because the delay scan reads the animators'
      // state.
      BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

      // Covers reel positions 0 to 4 and uses each engine's FreeSpinConfig. Unlike the bonus and
      // regular stops, it passes false, a null anticipation sound and the shared delay array.
      return CreateActicipationAllEnginesParallelAction(_reelEngines, _gameConfigs, 5, (int i, int[] delays) => 
        new Slot153SlotStopAction(
          i,
          _reelEngines[i],
          _responseHolder.SubViewReels[i],
          _gameConfigs[i].FreeSpinConfig,
          _gameConfigs[i].AnticipationConfig,
          soundModel,
          MachineEnvironment.AnticipatorActivator[i],
          _landingAnimators,
          false,
          _slotConfig,
          null,
          delays
        ));
    }

  }
}
