/*
 * Supplies this slot's line model from an N-ways provider instead of the default one, keeping the
 * provider in the inherited field.
 */
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Common.LineModel;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using ReelsEngine.Lines;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot49
{
    internal class NWaysGraphicsSlotParams : DefaultGraphicsSlotParams
    {
        public override ILineModel CreateLineModel(GameComponent scene, IResourceFactory resourceFactory)
        {
            _lineModelProvider = new NWaysLineModelProvider();
            return _lineModelProvider.Create(scene, resourceFactory, ResourceConvention);
        }
    }
}
