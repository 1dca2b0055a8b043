/*
 * Scatter-spin animation component built on Slot174's. It passes true as the base's second
 * argument and stops each engine with Slot212SlotStopAction.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot174.Animations;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
	internal class Slot212ScatterAnimationComponent : Slot174ScatterAnimationComponent
	{
		public Slot212ScatterAnimationComponent(params ILandingAnimator[] landingAnimators) : base(landingAnimators, true)
		{
		}

		/// <summary>
		/// The spin config comes from the slot state through GetSpinConfig. Anticipation stays
		/// capped at reel index 2 by the stop action's default.
		/// </summary>
		protected override AbstractIntervalAction CreateSingleEngineStopAction(int engineIndex)
		{
			return new Slot212SlotStopAction(engineIndex,
				_reelEngines[engineIndex],
				_responseHolder.SubViewReels[engineIndex],
				MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[engineIndex]),
				_gameConfigs[engineIndex].AnticipationConfig,
				GetRegularSoundModel(),
				MachineEnvironment.AnticipatorActivator[engineIndex],
				_landingAnimators,
				_isUseAnticipation);
		}
	}
}
