/*
 * Builds the reel-stop animation for regular spins on top of the Slot119 regular-spin component.
 * The base class supplies the landing animators and the anticipation sound. This class only swaps
 * in Slot153SlotStopAction with the Slot153 config.
 */
using Evtero.Scene.V2;
using ReelsEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot119.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot153.Animations.Actions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.Animations
{
  internal class Slot153RegularSpinAnimationComponent : Slot119RegularSpinAnimationComponent
  {
    private readonly Slot153Config _slotConfig;

    public Slot153RegularSpinAnimationComponent(Slot153Config slotConfig, ILandingAnimator[] landingAnimators) : base(landingAnimators)
    {
      _slotConfig = slotConfig;
    }

    protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
    {
      // Prepares the inherited landing animators with the stop state before any per-engine action
      // reads them.
      BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
      // Engines stop in series, and each gets the spin config chosen from the current slot state,
      // the regular sound model and the _anticipationSound inherited from the base class.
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
