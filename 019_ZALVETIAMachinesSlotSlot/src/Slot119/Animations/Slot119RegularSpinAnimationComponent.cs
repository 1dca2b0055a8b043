using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;

namespace ZALVETIA.Machines.Slot.Slot.Slot119.Animations
{
    /// <summary>
    /// The regular spins of machine 119's slots of several reel engines (153's, 158's): the engines stop one after
    /// another with their anticipation, each reel waiting out the landing its icons play; the first anticipating reel
    /// plays the anticipation's start sound ("anticipationStart" in the sounds' scene).
    /// </summary>
    public class Slot119RegularSpinAnimationComponent : MultiEngineRegularSpinAnimationComponent
    {
        protected readonly ILandingAnimator[] _landingAnimators;
        protected ISoundPlayerWrapper _anticipationSound;

        public Slot119RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        public override void Initialize()
        {
            base.Initialize();
            _anticipationSound = MachineEnvironment.SoundsScene.FindById<SoundPlayerSceneObject>("anticipationStart").ToSoundWrapper();
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            // The landings learn the response before the stop asks them for their delays.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return _reelEngines.CreateAnticipationAllEnginesSeriesAction(_gameConfigs, i =>
                new SequentialAnticipatedSlotStopActionWithLandingAnimation(i, _reelEngines[i], _responseHolder.SubViewReels[i],
                    _slotState.GetSpinConfig(_gameConfigs[i]), _gameConfigs[i].AnticipationConfig, GetRegularSoundModel(),
                    MachineEnvironment.AnticipatorActivator[i], _landingAnimators, true, _anticipationSound));
        }
    }
}
