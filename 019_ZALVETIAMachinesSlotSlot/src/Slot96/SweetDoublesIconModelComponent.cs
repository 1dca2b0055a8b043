/*
 * Loads the icon scene first, then builds the Sweet Doubles icon model from the icon and sound
 * scenes as V3 nodes, with the resource animation name.
 */
using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
    internal class SweetDoublesIconModelComponent : RightIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            LoadIconScene();

            return new SweetDoublesIconModel(_icons as Evtero.Scene.V3.AbstractNode, _soundsScene as Evtero.Scene.V3.AbstractNode,
                NameConvention, _slotParams.ResourceConvention.AnimationName);
        }
    }
}
