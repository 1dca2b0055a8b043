/*
 * Scatter game component for this machine; the onCenter argument is ignored and the base always
 * receives false.
 */
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
    class Slot65ScatterGameComponent : AdvancedScatterGameComponent
    {
        public Slot65ScatterGameComponent(ScatterType scatterType, bool onCenter = false)
            : base(scatterType, false)
        {
        }
    }
}
