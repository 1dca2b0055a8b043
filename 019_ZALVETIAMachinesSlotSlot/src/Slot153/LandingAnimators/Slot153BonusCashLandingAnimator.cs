/*
 * Landing animator for the bonus cash icons. Its win threshold and its per-reel maximum icon
 * counts both come from Slot153Config, and it adds no per-reel landing delay.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.LandingAnimators
{
    class Slot153BonusCashLandingAnimator: ConditionalLandingAnimator
    {
        protected Slot153Config CustomConfig { get; }
        protected override int MinimumLandingIconsToWin
        {
            get { return CustomConfig.BonusGameCashIconsMinimumToWin; }
        }

        public Slot153BonusCashLandingAnimator(
            ReelEngine reelEngine,
            int engineIndex,
            int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter,
            bool playLandingAfterStopPressed,
            Slot153Config slotConfig,
            params int[] iconsIds) :
                base(
                    reelEngine,
                    engineIndex,
                    gameSubTypeId,
                    viewReelsGetter,
                    playLandingAfterStopPressed,
                    iconsIds)
        {
            CustomConfig = slotConfig;
        }

        /// <summary>
        /// The array is returned straight from the config, so its length and contents are set
        /// there; reelCount does not affect it.
        /// </summary>
        protected override int[] CreateMaxIconsOnReels(int reelCount)
        {
            return CustomConfig.BonusGameCashIconsOnReelsCount;
        }

        /// <summary>
        /// Zero for every engine and reel, so no reel waits on another before its landing
        /// animation.
        /// </summary>
        public override int GetDelayForReel(int engineIndex, int reelIndex)
        {
			return 0;
        }
    }
}
