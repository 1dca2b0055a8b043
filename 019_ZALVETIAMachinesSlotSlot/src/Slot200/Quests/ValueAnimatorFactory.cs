/*
 * Builds a ValueAnimator and initializes it with the value holder and frame pulse before
 * returning, so callers can use it at once.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot200.Quests
{
    internal class ValueAnimatorFactory
    {
        public IValueAnimator Create(
            Evtero.Scene.V3.AbstractNode gameScene,
            Evtero.Scene.V3.AbstractNode valueHolder,
            Evtero.IFramePulse framePulse)
        {
            var result = new ValueAnimator(gameScene);
            result.Initialize(valueHolder, framePulse);
            return result;
        }
    }
}
