/*
 * Declares a numeric display that can be set, redrawn, animated and told to free its resources.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot200.Quests
{
    public interface IValueAnimator
    {
        void SetValue(double value);
        void ReDrawValue();
        void AnimateValue();
        void FreeResources();
    }
}
