/*
 * Landing component that creates Slot153BonusCashLandingAnimator instances for the config's bonus
 * cash icons, passing the same Slot153Config into each one.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
using Evtero.Components;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.LandingAnimators
{
    class Slot153LandingAnimationComponent: BaseLandingAnimationComponent<Slot153BonusCashLandingAnimator>
    {
        private readonly Slot153Config _slotConfig;
        public Slot153LandingAnimationComponent(int engineIndex, bool playLandingAfterStopPressed, Slot153Config slotConfig):
            base(engineIndex, playLandingAfterStopPressed, slotConfig.BonusGameCashIcons)
        {
            // Kept so GetParameters can hand it to every animator it builds.
            _slotConfig = slotConfig;
        }

        protected override object[] GetParameters(
            ReelEngine reelEngine,
            int engineIndex,
            int gameSubTypeId,
            System.Func<List<List<int>>> viewReelsGetter,
            GameComponent soundsScene,
            IIconModel iconModel,
            bool playLandingAfterStopPressed,
            int[] iconsIds)
        {
            // Elements follow the parameter order of the Slot153BonusCashLandingAnimator
            // constructor, with _slotConfig placed before iconsIds, which fills its params array;
            // soundsScene and iconModel are not passed on.
            return new object[] {
                reelEngine,
                engineIndex,
                gameSubTypeId,
                viewReelsGetter,
                playLandingAfterStopPressed,
                _slotConfig,
                iconsIds
            };
        }

    }
}
