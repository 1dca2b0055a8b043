using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot119.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot153.Animations.Actions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.Animations
{
    /// <summary>
    /// Machine 153's scatter spins: the engines stop one after another with anticipation and the anticipation's start
    /// sound, as its regular and bonus spins stop (its own stop action), then each engine shows its scatter win.
    /// </summary>
    internal class Slot153ScatterAnimationComponent : Slot119ScatterAnimationComponent
    {
        private readonly Slot153Config _slotConfig;
        private ISoundPlayerWrapper _anticipationSound;

        public Slot153ScatterAnimationComponent(Slot153Config slotConfig, ILandingAnimator[] landingAnimators) : base(landingAnimators)
        {
            _slotConfig = slotConfig;
        }

        public override void Initialize()
        {
            base.Initialize();
            _anticipationSound = MachineEnvironment.SoundsScene.FindById<SoundPlayerSceneObject>("anticipationStart").ToSoundWrapper();
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(_reelEngines, _gameConfigs, i =>
                new Slot153SlotStopAction(i, _reelEngines[i], _responseHolder.SubViewReels[i],
                    MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]), _gameConfigs[i].AnticipationConfig, GetRegularSoundModel(),
                    MachineEnvironment.AnticipatorActivator[i], _landingAnimators, true, _slotConfig, _anticipationSound));
        }
    }
}
