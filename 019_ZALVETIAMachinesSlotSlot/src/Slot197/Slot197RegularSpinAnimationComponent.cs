/*
 * Builds the reel stop action for regular spins across all reel engines. The landing animators are
 * first fed the stop state. Then each engine gets its own anticipated stop action, built from that
 * engine's view reels and its spin and anticipation configs. Each action also receives the shared
 * landing animators, a random voiceover and the lucky reel scene object found in Initialize.
 */
using System;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using SceneObject = Evtero.Scene.V2.SceneObject;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    internal class Slot197RegularSpinAnimationComponent : MultiEngineRegularSpinAnimationComponent
    {
        private const int RandomVoiceCount = 5;
        
        private readonly ILandingAnimator[] _landingAnimators;

        private SceneObject _luckyReel;
        
        private readonly Random _random = new Random();
        
        public Slot197RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        public override void Initialize()
        {
            base.Initialize();
            
            _luckyReel = MachineEnvironment.SlotScene.FindById<SceneObject>("lucky_reel");
        }

        protected override Evtero.Actions.Interval.AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            // The landing animators receive the stop state before the per-engine actions that hold
            // them are created.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

            return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(_reelEngines, _gameConfigs, i =>
                new Slot197AnticipatedSlotStopAction(
                    i,
                    _reelEngines[i],
                    _responseHolder.SubViewReels[i],
                    MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),
                    _gameConfigs[i].AnticipationConfig,
                    GetRegularSoundModel(),
                    ((GameEnvironment)MachineEnvironment).AnticipatorActivator[i],
                    _landingAnimators,
                    true,
                    GetRandomVoiceover(),
                    _luckyReel
                ));
        }
        
        /// <summary>
        /// Picks one of the sound objects random_0 to random_4, because with RandomVoiceCount at 5,
        /// Next returns 0 to 4. The factory calls this for each engine, so engines can get
        /// different voiceovers.
        /// </summary>
        private ISoundPlayerWrapper GetRandomVoiceover()
        {
            var index = _random.Next(0, RandomVoiceCount);
            
            return MachineEnvironment.SoundsScene.FindById<GameComponent>($"random_{index}").GetSoundWrapper();
        }
    }
}
