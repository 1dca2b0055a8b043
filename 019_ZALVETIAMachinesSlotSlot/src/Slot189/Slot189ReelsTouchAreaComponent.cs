/*
 * Cheat touch area for Slot189 whose placeholder name is the first multi-slot parameter's
 * icons-holder name, formatted with the cheat holder index.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot189
{
    using CheatArea;

    using Slots.Common;
    using Slots.Common.API.Model.Machine;
    using MultiEngine;

    internal class Slot189ReelsTouchAreaComponent : MultiEngineReelsTouchAreaComponent
    {
        public Slot189ReelsTouchAreaComponent(int cheatIconHolderIndex) : base(cheatIconHolderIndex)
        {
        }

        protected override string CheatAreaPlaceholderTemplate
        {
            get
            {
                // The as cast yields null for any other environment type, and this property then
                // throws.
                return string.Format((MachineEnvironment as MultiEngineMachineEnvironment).MultiSlotParams.Params[0].ResourceConvention.IconsHolderName, _cheatIconHolderIndex);
            }
        }
    }
}
