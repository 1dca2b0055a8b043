/*
 * Builds the reel stop action for free spins. If the current response has active game zones, it
 * returns one priority stop action built from the first engine's configs. Otherwise it plays the
 * multiplier effect and then stops all engines in parallel with anticipation and landing
 * animation, using each engine's free spin config.
 */
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Components.ReelsEffects;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.Slot.Slot212.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
	internal class Slot212FreeSpinsAnimationComponent : MultiEngineRespinFreeSpinAnimationComponent
	{
		private readonly IReelsEffect _multiplierEffect;
		private readonly ILandingAnimator[] _landingAnimators;

		public Slot212FreeSpinsAnimationComponent(IReelsEffect multiplierEffect, params ILandingAnimator[] landingAnimators)
		{
			_multiplierEffect = multiplierEffect;
			_landingAnimators = landingAnimators;
		}
		
		protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
		{
			// Runs before either branch is chosen, so both stop paths start with the landing
			// animators processed for the Stop state.
			BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
			// Only the first engine's activator is taken, and it is passed to the priority action
			// and to every engine's stop in the parallel branch.
			var anticipatorActivator = MachineEnvironment.AnticipatorActivator[0];
			
			if (!CurrentResponse.ActiveGameZones.IsNullOrEmpty())
			{
				return new Slot212StopActionWithPriority(
					MachineEnvironment.ReelEngine,
					CurrentResponse.ViewReels,
					_gameConfigs[0].FreeSpinConfig,
					_gameConfigs[0].AnticipationConfig,
					soundModel,
					anticipatorActivator,
					CurrentResponse.ActiveGameZones);
			}

			// The multiplier effect comes first in the sequence. In each engine's stop, the final
			// false is passed as the flag that turns anticipation on.
			return new SequenceInterval(
				_multiplierEffect.GetEffectAction(),
				MultiEngineUtils.CreateActicipationAllEnginesParallelAction(_reelEngines, _gameConfigs,
					i => new SequentialAnticipatedSlotStopActionWithLandingAnimation(
						i,
						_reelEngines[i],
						_responseHolder.SubViewReels[i],
						_gameConfigs[i].FreeSpinConfig,
						_gameConfigs[i].AnticipationConfig,
						soundModel,
						anticipatorActivator,
						_landingAnimators,
						false)));
		}
	}
}
