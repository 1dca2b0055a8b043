/*
 * Conditional landing animator that passes every constructor argument unchanged to
 * ConditionalLandingAnimator and overrides only the minimum number of landing icons, setting it to
 * one.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    internal class Slot200ConditionalLandingAnimator : ConditionalLandingAnimator
    {
        public Slot200ConditionalLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId, Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, params int[] iconsIds) : base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds)
        {
        }

        protected override int MinimumLandingIconsToWin => 1;
    }
}
