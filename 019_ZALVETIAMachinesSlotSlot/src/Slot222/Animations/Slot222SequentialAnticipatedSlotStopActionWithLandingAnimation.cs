using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot213.Components;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot222.Animations
{
    /// <summary>
    /// 213's stop of an engine whose anticipation of an icon (by its index in the anticipation config) stops once the reels
    /// before hold as many of it as the config's most icons for a win (no limit for an icon past the list's end).
    /// </summary>
    internal class Slot222SequentialAnticipatedSlotStopActionWithLandingAnimation : Slot213SequentialAnticipatedSlotStopActionWithLandingAnimation
    {
        private readonly IList<int> _anticipationMaxIconForWin;

        public Slot222SequentialAnticipatedSlotStopActionWithLandingAnimation(int engineIndex, ReelEngine engine, List<List<int>> viewReels,
            ISpinConfig spinConfig, IAnticipationConfig anticipationConfig, IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator,
            ILandingAnimator[] landingAnimators, bool isUseAnticipation, IList<int> anticipationMaxIconForWin,
            ISoundPlayerWrapper startAnticipationSound = null)
            : base(engineIndex, engine, viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator, landingAnimators,
                isUseAnticipation, startAnticipationSound)
        {
            _anticipationMaxIconForWin = anticipationMaxIconForWin ?? new List<int>();
        }

        protected override bool CollectAnticipationParams(int reel, int index, int[] successAttempts, ref bool accelerate, ref bool showAnticipator)
        {
            var anticipated = false;
            var accelerated = false;
            var lose = base.CollectAnticipationParams(reel, index, successAttempts, ref accelerated, ref anticipated);
            var overMax = index < _anticipationMaxIconForWin.Count && successAttempts[index] >= _anticipationMaxIconForWin[index];
            accelerate |= accelerated && !overMax;
            showAnticipator |= anticipated && !overMax;
            return lose;
        }
    }
}
