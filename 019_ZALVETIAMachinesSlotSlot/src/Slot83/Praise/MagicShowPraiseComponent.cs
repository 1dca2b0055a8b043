/*
 * Praise component that moves the animation to draw order 10 after the base creates it.
 */
using ZALVETIA.Machines.Slot.Components.Praise;

namespace ZALVETIA.Machines.Slot.Slot.Slot83.Praise
{
    public class MagicShowPraiseComponent: PraiseComponent
    {
        private const int AnimationDrawOrder = 10;

        protected override void CreateAnimation()
        {
            base.CreateAnimation();
            AnimationAdapter.DrawOrder = AnimationDrawOrder;
        }
    }
}
