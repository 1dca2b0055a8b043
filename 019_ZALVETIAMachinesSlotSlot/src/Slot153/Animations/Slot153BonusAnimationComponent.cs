/*
 * Builds the reel-stop animation used while the bonus game runs across several reel engines.
 * Initialize looks up the anticipation start sound once and keeps it as a wrapper. Each stop first
 * passes the stop state to the shared landing animators. It then chains one Slot153SlotStopAction
 * per engine into a series action that receives those animators and the sound. Initialize must run
 * before the first stop, or the stop actions receive a null sound.
 */
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Slot.Slot153.Animations.Actions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.Animations
{
  internal class Slot153BonusAnimationComponent : MultiEngineBonusAnimationComponent
  {
    private readonly Slot153Config _slotConfig;
    private readonly ILandingAnimator[] _landingAnimators;
    /// <summary>
    /// Set only in Initialize and handed to every stop action built afterwards.
    /// </summary>
    private ISoundPlayerWrapper _anticipationSound;

    public Slot153BonusAnimationComponent(Slot153Config slotConfig, ILandingAnimator[] landingAnimators)
    {
      _slotConfig = slotConfig;
      _landingAnimators = landingAnimators;
    }

    public override void Initialize()
    {
      base.Initialize();
      _anticipationSound = MachineEnvironment.SoundsScene.FindById<SoundPlayerSceneObject>("anticipationStart").ToSoundWrapper();
    }

    protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
    {
      // Runs before any stop action is built, so the animators already hold the stop response when
      // the per-engine actions read them.
      BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
      // The factory is called with each engine index i, and that index selects the engine, its
      // sub-view reels, its game config and its anticipator.
      return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(_reelEngines, _gameConfigs, i =>
        new Slot153SlotStopAction(
          i,
          _reelEngines[i],
          _responseHolder.SubViewReels[i],
          MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),
          _gameConfigs[i].AnticipationConfig,
          GetRegularSoundModel(),
          MachineEnvironment.AnticipatorActivator[i],
          _landingAnimators,
          true,
          _slotConfig,
          _anticipationSound
        ));
    }
  }
}
