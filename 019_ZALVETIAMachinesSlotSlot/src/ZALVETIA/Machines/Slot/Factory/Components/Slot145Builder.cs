/*
 * Inherits the whole Slot109Builder setup and changes only the extra-win step.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.Slot.Slot109;
using ZALVETIA.Machines.Slot.Components.AnticipatorsActivator;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot145Builder : Slot109Builder
    {
        /// <summary>
        /// Replaces the inherited step with big and mega win popups using the show animation and a
        /// 0.5 value; nothing else is added here.
        /// </summary>
        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show", "slot/popups/megawin/scene.object", "show", 0.5f));
        }
    }
}
