/*
 * Stop sequence for the Slot205 reels, built on the Slot144 landing stop. It counts all
 * anticipation icons together, whatever their kind, and decides on reel 2 whether to show the
 * anticipator or accelerate. Reel 3 gets the anticipation duration as its delay, and the first
 * reel can get a fixed extra delay. Each reel stop is a Slot205SingleReelStopAction carrying the
 * delay and flags computed here.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot144;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot205.Animations
{
    class Slot205SlotStopActionWithManyScatters : Slot144SlotStopActionWithLanding
    {      
        private const int ReelBeforeLuckyId = 2;
        /// <summary>
        /// Added to reel 0's stop delay, in the same unit as ReelStopParams.Delay.
        /// </summary>
        private const int LongSpinDelay = 1000;

        private readonly bool _isNeedToDelay;

        public Slot205SlotStopActionWithManyScatters(
            ReelEngine engine,
            List<List<int>> viewReels,
            ISpinConfig spinConfig,
            IReelSoundModel sounds,
            IAnticipationConfig anticipationConfig,
            IReelAnimationActivator anticipatorActivator,
            IList<ILandingAnimator> landingAnimators,
            int maxWinIconsOnReel,
            bool isNeedToDelay = false) 
            : base(
                engine,
                viewReels,
                spinConfig,
                anticipationConfig,
                sounds,
                anticipatorActivator,
                landingAnimators,
                maxWinIconsOnReel,
                0) { _isNeedToDelay = isNeedToDelay; }

        protected override AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {

            // Only reel 0 is lengthened: for example, a base delay of 200 becomes 1200 when the
            // flag is set.
            var delay = parameters.Delay + ((_isNeedToDelay && reel == 0) ? LongSpinDelay : 0);

            return new Slot205SingleReelStopAction(
                reel,
                Engine,
                ViewReels[reel],
                AnticipationConfig,
                delay,
                parameters.ShowAnticipator,
                parameters.AddAccelerationFromNextReel,
                AnticipatorActivator,
                Sounds
                );
        }
        
        protected override bool CollectAnticipationParams(
            int reel, 
            int index,
            int[] successAttempts,
            ref bool accelerate,
            ref bool showAnticipator)
        {
            // AllAttempts[index] counts how many of this index's anticipation reels have been
            // processed, and IsLose uses it.
            var hasReel = AnticipationConfig.AnticipationReels[index].Contains(reel);
            if (hasReel)
                AllAttempts[index]++;

            var hasIcon = HasIcon(reel, index);
            var isLose = IsLocked[index] || IsLose(hasReel, hasIcon, index, reel, successAttempts);
            // Accelerate is only ever switched on here, when reels 1 and 2 each hold exactly one
            // anticipation icon. showAnticipator is overwritten on every call and can be true only
            // for reel 2.
            accelerate |= reel == ReelBeforeLuckyId && HasOneIconOnReel(1) && HasOneIconOnReel(2);
            showAnticipator = !isLose && reel == ReelBeforeLuckyId;

            return isLose;
        }

        protected override int GetDelay(int reel)
        {
            if (!UseAnticipationDelay || reel != 3)
                return SpinConfig.SpinStopDelay;

            return AnticipationConfig.ContinueDurationAnticipating;
        }

        protected override bool ContainsOnReel(List<int> reel, int icon)
        {
            // The icon argument is ignored: a reel matches if it holds any anticipation icon.
            return reel.Any(x => AnticipationConfig.AnticipationIcons.Contains(x)); 
        }

        protected override bool IsLose(bool hasReel, bool hasIcon, int index, int reel, int[] successAttempts)
        {
            // The reel is lost when the reels still left, plus the successes so far, plus the
            // anticipation icons on this reel cannot reach the minimum. Example: 5 listed reels, 3
            // processed, 1 success and 1 icon here give 2 + 1 + 1 = 4, which loses against a
            // minimum of 5.
            return hasReel && 
                   AnticipationConfig.AnticipationReels[index].Length - AllAttempts[index] 
                   + successAttempts[index] 
                   + ViewReels[reel].Count(AnticipationConfig.AnticipationIcons.Contains) < AnticipationConfig.MinIconsForWin[index];
        }
        
        protected override void IncrementSuccessAttempts(int[] successAttempts, int iconIndex, int reelIndex)
        {
            for (var i = 0; i < AnticipationConfig.AnticipationIcons.Length; i++)
            {
                // Every index gets the same count of all anticipation icons on the reel, and
                // iconIndex is not used.
                successAttempts[i] += ViewReels[reelIndex].Count(AnticipationConfig.AnticipationIcons.Contains);
            }
        }

        private bool HasOneIconOnReel(int reel)
        {
            return ViewReels[reel].Count(AnticipationConfig.AnticipationIcons.Contains) == 1;
        }
    }
}
