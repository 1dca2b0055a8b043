/*
 * Stop action that keeps the base anticipation and landing behaviour but never anticipates a reel
 * whose index is above a set maximum.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
	internal class Slot212SlotStopAction : SequentialAnticipatedSlotStopActionWithLandingAnimation
	{
		/// <summary>
		/// Highest reel index that may be anticipated. It defaults to 2 and is inclusive.
		/// </summary>
		private readonly int _maxAnticipationReelIndex;
		public Slot212SlotStopAction(
			int engineIndex,
			ReelEngine engine,
			List<List<int>> viewReels,
			ISpinConfig spinConfig,
			IAnticipationConfig anticipationConfig,
			IReelSoundModel sounds,
			IReelAnimationActivator anticipatorActivator,
			ILandingAnimator[] landingAnimators,
			bool isUseAnticipation,
			ISoundPlayerWrapper startAnticipationSound = null,
			int maxAnticipationReelIndex = 2) : base(
				engineIndex,
				engine,
				viewReels,
				spinConfig,
				anticipationConfig,
				sounds,
				anticipatorActivator,
				landingAnimators,
				isUseAnticipation,
				startAnticipationSound)
		{
			_maxAnticipationReelIndex = maxAnticipationReelIndex;
		}
		
		/// <summary>
		/// Both conditions must hold. With the default of 2, reel 1 follows the base rule, while
		/// reel 3 is never anticipated even when the base rule asks for it.
		/// </summary>
		protected override bool DoesReelNeedToBeAnticipated(int reel)
		{
			return base.DoesReelNeedToBeAnticipated(reel) && reel <= _maxAnticipationReelIndex;
		}
	}
}
