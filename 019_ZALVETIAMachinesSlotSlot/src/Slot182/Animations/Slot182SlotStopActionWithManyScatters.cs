/*
 * A reel-stop action whose anticipation counts every configured anticipation icon on a reel
 * together instead of one particular icon. Each reel is stopped with a
 * Slot134SingleReelStopAction. For each anticipation entry, AllAttempts counts the configured
 * reels already reached and successAttempts counts the icons landed. An entry is lost once the
 * reels left cannot bring the count up to MinIconsForWin.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Slot.Slot134.Animation;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot144;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Animations
{
    internal class Slot182SlotStopActionWithManyScatters : Slot144SlotStopActionWithLanding
    {
        public Slot182SlotStopActionWithManyScatters(ReelEngine engine, List<List<int>> viewReels, ISpinConfig spinConfig, IAnticipationConfig anticipationConfig, IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator, ILandingAnimator[] landingAnimators, int maxWinIconsOnReel, int engineIndex = 0)
            : base(engine, viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator, landingAnimators, maxWinIconsOnReel, engineIndex)
        {
        }

        protected override Evtero.Actions.Interval.AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {
            return new Slot134SingleReelStopAction(Engine, reel, ViewReels[reel], parameters.Delay, parameters.ShowAnticipator, AnticipationConfig, parameters.AddAccelerationFromNextReel, Sounds, AnticipatorActivator);
        }

        /// <summary>
        /// AllAttempts is incremented before IsLose runs, so the reel being examined already counts
        /// as used. A locked entry always counts as lost. Acceleration starts one icon short of a
        /// win: with MinIconsForWin 3 and successAttempts 2, accelerate becomes true. Both flags
        /// are only ever OR-ed to true, never cleared.
        /// </summary>
        protected override bool CollectAnticipationParams(int reel, int index, int[] successAttempts, ref bool accelerate, ref bool showAnticipator)
        {
            var hasReel = AnticipationConfig.AnticipationReels[index].Contains(reel);
            if (hasReel)
            {
                AllAttempts[index]++;
            }
            var hasIcon = HasIcon(reel, index);
            var minIconsForWin = GetMinIconsForWin(index);
            var lose = IsLocked[index] || IsLose(hasReel, hasIcon, index, reel, successAttempts);

            accelerate |= !lose && successAttempts[index] >= minIconsForWin - 1;
            showAnticipator |= !lose && hasIcon;
            return lose;
        }

        protected override bool ContainsOnReel(List<int> reel, int icon)
        {
            // Returns true if the reel holds any configured anticipation icon, whichever icon is
            // asked about.
            return reel.Any(x => AnticipationConfig.AnticipationIcons.Contains(x));
        }

        protected override bool IsLose(bool hasReel, bool hasIcon, int index, int reel, int[] successAttempts)
        {
            // Reels left plus icons landed plus this reel's anticipation icons must reach the
            // minimum. Example: 5 anticipation reels, 3 reached, 0 landed and 1 on this reel give
            // 5-3+0+1=3, which is not below 3, so the entry is not lost; with no icon on this reel
            // the total is 2, so it is lost.
            return hasReel && AnticipationConfig.AnticipationReels[index].Length - AllAttempts[index] + successAttempts[index] + IconsCount(ViewReels[reel], AnticipationConfig.AnticipationIcons) < AnticipationConfig.MinIconsForWin[index];
        }

        protected override void IncrementSuccessAttempts(int[] successAttempts, int iconIndex, int reelIndex)
        {
            // Every entry gains the full count of anticipation icons on this reel; for example,
            // two such icons on the reel add 2 to each entry.
            for (int i = 0; i < AnticipationConfig.AnticipationIcons.Length; i++)
            {
                successAttempts[i] += IconsCount(ViewReels[reelIndex], AnticipationConfig.AnticipationIcons);
            }
        }
    }
}
