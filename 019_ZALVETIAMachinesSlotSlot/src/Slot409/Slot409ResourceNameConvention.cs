using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot409
{
    /// <summary>
    /// The machine's resources as the multi-engine machines name theirs; no file names any of its
    /// own.
    /// </summary>
    public class Slot409ResourceNameConvention : MultiEngineResourceNameConvention
    {
    }
}
