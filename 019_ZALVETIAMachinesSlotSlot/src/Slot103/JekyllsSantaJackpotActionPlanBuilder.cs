/*
 * Extends the Jekylls jackpot plan builder and passes every dependency straight to the base. Its
 * only override is the anticipated stop plan, which uses the Santa anticipation stop sequence.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot77;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot103
{
	internal class JekyllsSantaJackpotActionPlanBuilder : JekyllsJackpotActionPlanBuilder
	{
		public JekyllsSantaJackpotActionPlanBuilder(ReelEngine engine, ILineModel lineModel,
													IReelsLinesObject lineRenderer, string animationName,
													IList<IReelAnimationActivator> anticipatorActivator,
													IReelAnimationActivator wildActivator,
													IReelAnimationActivator featureActivator, List<IconDescr> wildIcons,
													IWildEnumerator wildEnumerator,
													ICustomBonusGraphicsSlotParams bonusParams,
													JekyllsJackpotFastCashLineAnimator fastCashLineAnimator)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator,
				featureActivator, wildIcons, wildEnumerator, bonusParams, fastCashLineAnimator) {}

		/// <summary>
		/// Runs the full anticipated reel stop first, which ends by waiting for the whole slot to
		/// stop and stopping the acceleration sound. Only after that does it fade out the
		/// start-spin sound.
		/// </summary>
		public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels,
																			IAnticipationConfig config,
																			ISpinConfig spinConfig, IReelSoundModel sounds)
		{
			return new SequenceInterval(new List<AbstractIntervalAction>()
			{
				JekyllsSantaSpin.AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator,
					sounds), Sounds.FadeStop(sounds.GetStartSpinSound())
			});
		}
	}
}
