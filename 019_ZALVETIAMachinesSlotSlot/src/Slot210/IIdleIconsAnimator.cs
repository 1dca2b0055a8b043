/*
 * Declares an internal contract for hiding idle animations on a win line's icons and resetting
 * icons.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot210
{
    interface IIdleIconsAnimator
    {
        void HideIdleAnimationForWinLine(IReadOnlyList<int> iconsIndexes);
        void ResetIcons();
    }
}
