using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>
    /// A slot component that puts its part (a render object, a model, an activator...) into the machine
    /// environment once the start response is known, and hears when the slot has started.
    /// </summary>
    public abstract class EnvironmentComponent : SlotComponent
    {
        /// <summary>Called after the start response is set, before the game starts.</summary>
        public virtual void ProcessEnvironment()
        {
        }

        /// <summary>Called once the slot has started.</summary>
        public virtual void OnSlotStarted()
        {
        }
    }
}
