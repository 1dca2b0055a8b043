/*
 * Overrides the multi-engine resource naming with a fixed line-config path and lines holder name.
 */
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot442
{
    public class Slot442ResourceNameConvention : MultiEngineResourceNameConvention
    {
        public override string LineConfigFile => "slot/lines.json";
        public override string LinesHolderName => "lines_holder_0";       
    }
}
