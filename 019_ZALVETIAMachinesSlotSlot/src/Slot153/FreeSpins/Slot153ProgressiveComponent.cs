/*
 * Drives the free-spins progressive feature and the bonus flow on the slot scene. It builds on the
 * Slot119 progressive component and replaces its state helper, fly-target provider, slot switcher
 * and animation provider with Slot153 versions that share the progress step size. During a coin
 * fly, each coin updates the counters and the panel text. A glow loop on the feature panel starts
 * with the first coin and stops after the last one. Bonus events hide the paytable button and the
 * buffalo art, and show them again afterwards. When the bonus finishes, the server's latest state
 * is copied into the current stop response.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Ext.Actions;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using XLog;
using GameComponentExtensions = Evtero.Ext.GameComponentExtensions;
using SceneObjectExtensions = Evtero.Ext.SceneObjectExtensions;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.FreeSpins
{
  internal class Slot153ProgressiveComponent : Slot119ProgressiveComponent, 
    IListener<Slot153Events.BonusStart>,
    IListener<Slot153Events.BonusJackpotWin>,
    IListener<Slot153Events.BonusFinish>,
    IListener<Slot153Events.BonusEnd>,
    IListener<Events.SlotEvents.BonusFinished>
  {
    private static readonly Logger Log = LogManager.Default.GetLogger("Slot153ProgressiveComponent");
    /// <summary>
    /// Passed unchanged to the fly-target provider, the slot switcher and the animation provider so
    /// all three use the same step.
    /// </summary>
    private readonly int _progressStepSize;
      
    private AbstractButtonNode _iButton;
    private SceneObject _buffalos;
    private SceneObject _freeSpinFeaturePanel;
    private SceneObject _freeSpinFeaturePanelTxt;
    private SceneObject _jackpotWin;
    private ActionActivator _glowActionActivator;
    /// <summary>
    /// Read at the start of every glow cycle, so setting it stops the loop only after the running
    /// cycle ends.
    /// </summary>
    private bool _isStopGlowAnimation;

    public Slot153ProgressiveComponent(int[] freeSpinsSlotsPassOrder, int freeSpinsProgressiveIconId, int freeSpinsProgressiveIconFakeId, int iconFlyDelay, int progressStepSize) : base(freeSpinsSlotsPassOrder, freeSpinsProgressiveIconId, freeSpinsProgressiveIconFakeId, iconFlyDelay)
    {
      _progressStepSize = progressStepSize;
    }

    public override void Initialize()
    {
      base.Initialize();
      _iButton = MachineEnvironment.Footer.SlotFooter.RootComponent.FindById<AbstractButtonNode>("paytable_button");
      _buffalos = MachineEnvironment.SlotScene.FindById<SceneObject>("buffalo_static");
      _freeSpinFeaturePanel = MachineEnvironment.SlotScene.FindById<SceneObject>("fs_feature_panel");
      _freeSpinFeaturePanelTxt = MachineEnvironment.SlotScene.FindById<SceneObject>("fs_feature_panel_txt");
      _jackpotWin = MachineEnvironment.SlotScene.FindById<SceneObject>("jackpot_win");
      // The glow action is built here, after _freeSpinFeaturePanel is found, because GetGlowAction
      // reads that panel's animation duration immediately.
      _glowActionActivator = new ActionActivator(MachineEnvironment.Game.FramePulse)
      {
        Action = GetGlowAction()
      };
    }

    protected override void OnGameStart(SpinResponse current, SpinResponse previous)
    {
      base.OnGameStart(current, previous);

      // Covers a game that opens with free spins already pending, which otherwise would not pass
      // through OnFreeSpinsStart before the button is hidden.
      if (current.FreeSpins.Count > 0)
      {
        _iButton.Hidden = true;
      }
    }

    protected override Slot119ProgressiveStateHelper CreateProgressiveStateHelper()
    {
      return new Slot153ProgressiveStateHelper();
    }

    protected override Slot119FlyTargetProvider CreateFlyTargetProvider()
    {
      return new Slot153FlyTargetProvider(MachineEnvironment.SlotScene as SceneObject, _progressiveStateHelper, _progressStepSize);
    }

    protected override Slot119SlotSwitcher CreateSlotSwitcher(MultiReelEngines multiReelEngines, Slot119ProgressiveStateHelper stateHelper)
    {
      return new Slot153SlotSwitcher(MachineEnvironment.SlotScene as SceneObject, multiReelEngines, stateHelper, _progressStepSize);
    }

    protected override Slot119AnimationActionsProvider CreateAnimationActionsProvider(MultiReelEngines multiReelEngines)
    {
      return new Slot153AnimationActionsProvider(MachineEnvironment.SlotScene as SceneObject, multiReelEngines, _freeSpinsProgressiveIconFakeId, _progressStepSize);
    }

    /// <summary>
    /// Example with delay 200: the coin-fly sound plays at 200 ms, the fly starts at 200 ms and the
    /// icon substitution starts at 300 ms, running alongside the fly.
    /// </summary>
    protected override AbstractIntervalAction GetFlyAndSubstituteAction(IconIndex icon, int reelEngineIndex, GameComponent flyObject, Slot119FlyTarget flyTarget, Vector2D holderPosition, int delay)
    {
      AbstractIntervalAction flyAction = _animationActionsProvider.GetFlyingObjectsAnimation(
        reelEngineIndex, flyObject, flyTarget, icon, holderPosition);
      AbstractIntervalAction subsAction = _animationActionsProvider.GetSubstituteAction(reelEngineIndex, icon);

      return
        new SequenceInterval(
          new DelayAction(delay),
          new FuncIntervalAction(
              () =>
              {
                  _soundSwitcher.PlayCoinFlyStartSound();
                  return;
              }
            ),
          new ParallelInterval(
            new SequenceInterval(
              new DelayAction(100),
              subsAction),
            flyAction
            )
          );
    }


    /// <summary>
    /// Each repetition is built lazily. It first checks the stop flag and stops the activator if
    /// the flag is set. It then posts default followed by anim, so the panel animation restarts
    /// every cycle. Finally it waits one full animation length before the next repetition.
    /// </summary>
    private AbstractIntervalAction GetGlowAction()
    {
      AbstractIntervalAction animation = _freeSpinFeaturePanel.GetAnimation("anim");
      return new RepeatInterval(
        new MultipleFactoredLazyAction(
          () =>
          {
            if (_isStopGlowAnimation)
            {
              _glowActionActivator.Stop();
            }

            var funcIntervalAction = new FuncIntervalAction(() =>
            {
              _freeSpinFeaturePanel.PostStateMachineEvent("default");
              _freeSpinFeaturePanel.PostStateMachineEvent("anim");
            });
            return new SequenceInterval(
              funcIntervalAction,
              new DelayAction(animation.DurationInMilliseconds));
          }), 0);
    }



    protected override void GameSceneActiveChanged(GameComponent obj)
    {
      base.GameSceneActiveChanged(obj);

      // Pauses the glow while the game scene is inactive and resumes it when the scene returns,
      // but only once the loop has been started.
      if (_glowActionActivator != null && _glowActionActivator.Started)
      {
        _glowActionActivator.Pause = !obj.Active;
      }
    }

    public void Handle(Slot153Events.BonusStart message)
    {
      _iButton.Hidden = true;
      // Posting default before hide makes the hide transition start from the base state.
      _buffalos.PostStateMachineEvent("default");
      _buffalos.PostStateMachineEvent("hide");
      if (MachineEnvironment.SlotState.IsAutospins)
      {
        // Autospin music is stopped for the bonus and restarted in the BonusEnd handler, both only
        // during autospins.
        _soundSwitcher.StopAutoSpinMusic();
      }
    }

    public void Handle(Slot153Events.BonusJackpotWin message)
    {
      _jackpotWin.PostStateMachineEvent("default");
      // The state name is built from the jackpot name in the message, so each jackpot needs a
      // matching jp_win_ state on that scene object.
      _jackpotWin.PostStateMachineEvent("jp_win_" + message.JackpotName);
    }
      
    /// <summary>
    /// Runs as async void, so the caller does not wait for it and exceptions after the await are
    /// not returned to anyone. A null result leaves the current response unchanged.
    /// </summary>
    public async void Handle(Slot153Events.BonusFinish message)
    {
      var spinResult = await GetStartGameResponse();
      if (spinResult == null)
      {
        return;
      }
      
      SpinResponse response = GameStateMachine.Stop.CurrentResponse;
      SpinResponse spinResponse = SpinResponseProvider.ToInternalSpinRespone(spinResult.lastSpinResult);
      // Copies the server's free spins, bonus flag, progressive states and active game zones into
      // the live stop response so later logic sees the post-bonus state. IsScatter becomes true
      // when at least one free spin is pending, for example 3 gives true and 0 gives false.
      response.FreeSpins = spinResponse.FreeSpins;
      response.IsScatter = spinResponse.FreeSpins.Count > 0;
      response.IsBonus = spinResponse.IsBonus;
      response.ProgressiveStates = spinResponse.ProgressiveStates;
      response.ActiveGameZones = spinResponse.ActiveGameZones;
    }

    public void Handle(Slot153Events.BonusEnd message)
    {
      _iButton.Hidden = false;
      if (MachineEnvironment.SlotState.IsAutospins)
      {
        _soundSwitcher.PlayAutoSpinMusic();
      }
    }

    /// <summary>
    /// Requests the game state for the current game subtype through the retrying request facade. It
    /// returns null when the call is cancelled or throws, and logs the error in the second case.
    /// </summary>
    protected async Task<Slots.Common.API.Model.Machine.StartGameResponse> GetStartGameResponse()
    {
      Slots.Common.API.Model.Machine.StartGameResponse response = null;
      try
      {
        using (var cts = new System.Threading.CancellationTokenSource())
        {
          response = await MachineEnvironment.RequestFacade.CallAndRepeatWhileFails(
            async () =>
            {
              var gameInfo = MachineEnvironment.GameInfo;
              return await MachineEnvironment.GameService.StateAsync(gameInfo.gameSubTypeId);
            }, cts.Token);
        }
      }
      catch (OperationCanceledException)
      {
        
      }
      catch (Exception e)
      {
        Log.Error("Unable to get start game response: " + e.Message);
      }

      return response;
    }

    public void Handle(Events.SlotEvents.BonusFinished message)
    {
      // Returns the buffalo art to its base state once the bonus has finished.
      _buffalos.PostStateMachineEvent("default");
    }

    protected override void OnFreeSpinsStart(SpinResponse current)
    {
      base.OnFreeSpinsStart(current);
      _iButton.Hidden = true;
    }

    protected override void OnFreeSpinsEnd(SpinResponse current)
    {
      base.OnFreeSpinsEnd(current);
      _iButton.Hidden = false;
      // Hide then default leaves the buffalo state machine in its default state at the end of free
      // spins.
      _buffalos.PostStateMachineEvent("hide");
      _buffalos.PostStateMachineEvent("default");
    }
    protected override void OnCoinFlyStarted(GameComponent flyObject, Slot119FlyTarget target)
    {
      SpinResponse response = GameStateMachine.Stop.CurrentResponse;
      // Each coin's target progress updates both the remaining-to-unlock display and the
      // progressive counter, then replays the panel text animation.
      _flyTargetProvider.UpdateMoreToUnlock(target.Progress);
      _progressiveUpdater.UpdateProgressiveCounter(target.Progress);
      _freeSpinFeaturePanelTxt.PostStateMachineEvent("default");
      _freeSpinFeaturePanelTxt.PostStateMachineEvent("anim");
    }

    protected override void OnCoinFlyEnded(GameComponent flyObject, Slot119FlyTarget target)
    {
      // The finished fly object goes back into _flyObjectProvider so later coins can use it.
      _flyObjectProvider.Push(flyObject);
    }

    protected override void OnCoinsFlyStarted()
    {
      // The flag is cleared together with the start, so a stop request left over from the previous
      // coin fly does not end the new loop.
      _glowActionActivator.Start();
      _isStopGlowAnimation = false;
    }

    protected override void OnCoinsFlyEnded()
    {
      // Only requests the stop; the glow cycle already running still plays to the end.
      _isStopGlowAnimation = true;
    }
  }
}
