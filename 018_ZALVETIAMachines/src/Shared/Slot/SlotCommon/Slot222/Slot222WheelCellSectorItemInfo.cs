/*
 * Plain data pair holding a wheel sector's prize type and its index.
 */
namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222
{
    using Slots.Common.API.Model.Machine;

    public class Slot222WheelCellSectorItemInfo
    {
        public PrizeType Type { get; set; }

        public int Index { get; set; }
    }
}
