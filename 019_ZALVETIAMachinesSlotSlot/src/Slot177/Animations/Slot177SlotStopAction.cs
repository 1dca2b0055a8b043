/*
 * Runs the reel stop sequence, keeping the inherited landing handling but replacing two steps.
 * Each reel stops through the single-reel stop action with its own delay, anticipator flag and
 * acceleration setting. The anticipation loss test uses its own count.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot134.Animation;
using ZALVETIA.Machines.Slot.Slot.Slot144;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Animations
{
    internal class Slot177SlotStopAction : Slot144SlotStopActionWithLanding
    {
        public Slot177SlotStopAction(ReelEngine engine,
            List<List<int>> viewReels,
            ISpinConfig spinConfig,
            IAnticipationConfig anticipationConfig,
            IReelSoundModel sounds,
            IReelAnimationActivator anticipatorActivator,
            ILandingAnimator[] landingAnimators,
            int maxWinIconsOnReel, int engineIndex = 0)
            : base(engine,
                viewReels,
                spinConfig,
                anticipationConfig,
                sounds,
                anticipatorActivator,
                landingAnimators,
                maxWinIconsOnReel,
                engineIndex)
        {
        }

        protected override AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {
            // Each call builds a new stop action for one reel, fed with that reel's view icons and
            // its own stop parameters.
            return new Slot134SingleReelStopAction(Engine,
                reel,
                ViewReels[reel],
                parameters.Delay,
                parameters.ShowAnticipator,
                AnticipationConfig,
                parameters.AddAccelerationFromNextReel,
                Sounds,
                AnticipatorActivator);
        }

        protected override bool IsLose(bool hasReel, bool hasIcon, int index, int reel, int[] successAttempts)
        {
            if (!hasReel) return false;

            // True when the count falls below the minimum. With 5 anticipation reels, 3 attempts
            // so far, 1 success and the icon on this reel, 5 - 3 + 1 + 1 = 4, which is not below a
            // minimum of 3, so it is not a loss. Without hasReel it is never a loss.
            return AnticipationConfig.AnticipationReels[index].Length - AllAttempts[index] + successAttempts[index] + (hasIcon ? 1 : 0) < AnticipationConfig.MinIconsForWin[index];
        }
    }
}
