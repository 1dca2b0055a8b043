/*
 * Builds the scatter-phase reel stop for a multi-engine machine, stopping engines in series with
 * anticipation and landing animations. Initialize must run before the first stop because it caches
 * the anticipation sound that every per-engine stop action receives. The landing animators passed
 * to the constructor are shared by all engines.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot164.Animations
{
    internal class Slot164ScatterAnimationComponent : MultiEngineScatterAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;
        private SoundPlayerSceneObject _anticipationSound;

        public Slot164ScatterAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Takes the first child of the "anticipationStart" sound object; First throws if that
            // object has no children.
            _anticipationSound = (SoundPlayerSceneObject) MachineEnvironment.SoundsScene.FindById("anticipationStart")
                .GetChildren().First();
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            // Passes the Stop state to every landing animator before any stop action is created.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

            // Engines stop in series, and each gets its own spin config chosen from the slot
            // state, plus the shared landing animators and anticipation sound.
            return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(_reelEngines, _gameConfigs,
                i => new SequentialAnticipatedSlotStopActionWithLandingAnimation(i, _reelEngines[i],
                    _responseHolder.SubViewReels[i],
                    MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]), _gameConfigs[i].AnticipationConfig,
                    GetRegularSoundModel(),
                    MachineEnvironment.AnticipatorActivator[i], _landingAnimators, true,
                    _anticipationSound.ToSoundWrapper()));
        }
    }
}
