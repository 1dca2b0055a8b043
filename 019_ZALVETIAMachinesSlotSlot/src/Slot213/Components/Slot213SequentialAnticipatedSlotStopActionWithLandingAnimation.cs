/*
 * Replaces the reel stop sequence with a single series built reel by reel. For each reel, in index
 * order, it adds the reel's stop action, then an anticipator sound if that reel's params show the
 * anticipator, then the reel's disable-anticipator action.
 */
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.V2ToV3Migration;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
	internal class  Slot213SequentialAnticipatedSlotStopActionWithLandingAnimation : SequentialAnticipatedSlotStopActionWithLandingAnimation
	{
		public Slot213SequentialAnticipatedSlotStopActionWithLandingAnimation(
			int engineIndex,
			ReelEngine engine,
			List<List<int>> viewReels,
			ISpinConfig spinConfig,
			IAnticipationConfig anticipationConfig,
			IReelSoundModel sounds,
			IReelAnimationActivator anticipatorActivator,
			ILandingAnimator[] landingAnimators,
			bool isUseAnticipation,
			ISoundPlayerWrapper startAnticipationSound = null) :
			base(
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
		}
		
		protected override AbstractIntervalAction GetReelsStopAction()
		{
			var actions = new List<AbstractIntervalAction>();
			// One ReelStopParamsList entry is read per reel index, so that list needs at least
			// ReelCount entries.
			for (var i = 0; i < Engine.ReelConfig.ReelCount; i++)
			{
				var actionParam = ReelStopParamsList[i];
				actions.Add(CreateReelStopAction(i, actionParam));
				if (actionParam.ShowAnticipator)
				{
					// The reel index is passed as both arguments to GetAnticipatorSound.
					var playSoundAction = new PlaySoundAction(Sounds.GetAnticipatorSound(i, i));
					actions.Add(playSoundAction);
				}

				// Added for every reel, whether or not the anticipator was shown.
				actions.Add(actionParam.DisableAnticipatorAction);
			}

			// For three reels with only reel 2 anticipated, the order is stop0, disable0, stop1,
			// disable1, stop2, sound2, disable2.
			return new SeriesAction(actions);
		}
	}
}
