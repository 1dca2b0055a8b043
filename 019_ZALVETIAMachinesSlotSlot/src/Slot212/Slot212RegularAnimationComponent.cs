/*
 * Keeps the Slot174 regular-spin animation behaviour but builds each engine's stop with
 * Slot212SlotStopAction, which limits which reels can be anticipated.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot174.Animations;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
	internal class Slot212RegularAnimationComponent : Slot174RegularSpinAnimationComponent
	{
		public Slot212RegularAnimationComponent(ILandingAnimator[] landingAnimators, bool isUseAnticipation = false) : base(landingAnimators, isUseAnticipation)
		{
		}

		/// <summary>
		/// Called per engine index, with the spin config chosen from the slot state. The maximum
		/// anticipation reel index is left at its default of 2, so reels above 2 are never
		/// anticipated.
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
