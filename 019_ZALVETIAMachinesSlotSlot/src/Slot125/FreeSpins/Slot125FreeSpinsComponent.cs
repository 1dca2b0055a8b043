using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot125.FreeSpins
{
    /// <summary>
    /// The free spins of machine 125's family (162 builds on it): the machine's hooks as the free spins won in regular
    /// play begin and end, told by the slot's state (162's free spins component is its only user).
    /// </summary>
    internal class Slot125FreeSpinsComponent : SlotComponent
    {
        public override void Initialize()
        {
            base.Initialize();
            MachineEnvironment.SlotState.StartFreeSpins += OnFreeSpinsStart;
            MachineEnvironment.SlotState.StopFreeSpins += OnFreeSpinsEnd;
        }

        /// <summary>The free spins begin with this response.</summary>
        protected virtual void OnFreeSpinsStart(SpinResponse current)
        {
        }

        /// <summary>The free spins ended with this response.</summary>
        protected virtual void OnFreeSpinsEnd(SpinResponse current)
        {
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.SlotState.StartFreeSpins -= OnFreeSpinsStart;
            MachineEnvironment.SlotState.StopFreeSpins -= OnFreeSpinsEnd;
            base.Unsubscribe();
        }
    }
}
