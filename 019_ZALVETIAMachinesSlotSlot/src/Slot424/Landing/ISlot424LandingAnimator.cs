/*
 * Landing animator contract with one synchronous Clear method and nothing else.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot424.Landing
{
    public interface ISlot424LandingAnimator
    {
        void Clear();
    }
}
