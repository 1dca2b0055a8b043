using ZALVETIA.Machines.Slot.Common.LineModel;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using ReelsEngine.Lines;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot60
{
    /// <summary>
    /// The parameters of a ways slot with long icons: its reels keep each long icon whole and its ways are drawn by
    /// the long any-ways line model.
    /// </summary>
    internal class LongNWaysSlotParams : LongIconsSlotParams
    {
        public override ILineModel CreateLineModel(GameComponent scene, IResourceFactory resourceFactory)
        {
            _lineModelProvider = new LongNWaysLineModelProvider();
            return _lineModelProvider.Create(scene, resourceFactory, ResourceConvention);
        }
    }
}
