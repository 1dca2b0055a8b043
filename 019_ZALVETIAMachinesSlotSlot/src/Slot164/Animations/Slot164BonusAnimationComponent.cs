/*
 * Replaces the multi-engine bonus animation with an empty zero-length action, so no bonus
 * animation plays for a bonus response.
 */
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot164.Animations
{
    internal class Slot164BonusAnimationComponent : MultiEngineBonusAnimationComponent
    {
        protected override AbstractIntervalAction CreateBonusAnimation(SpinResponse r)
        {
            return new EmptyIntervalAction(0);
        }
    }
}
