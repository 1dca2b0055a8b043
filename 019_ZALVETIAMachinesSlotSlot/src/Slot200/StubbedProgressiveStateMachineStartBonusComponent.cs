/*
 * A progressive start bonus component with its bonus id fixed at 15; isClearScreen, true by
 * default, goes to the base.
 */
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    internal class StubbedProgressiveStateMachineStartBonusComponent : ProgressiveStateMachineStartBonusComponent
    {
        public StubbedProgressiveStateMachineStartBonusComponent(bool isClearScreen = true)
            : base(isClearScreen)
        {
        }

        protected override int GetBonusId()
        {
            return 15;
        }
    }
}
