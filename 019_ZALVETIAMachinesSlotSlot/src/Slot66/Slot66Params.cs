using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot66
{
    /// <summary>
    /// Machine 66's slot parameters, which 98's, 115's and 128's builders and 128's parameters start from
    /// (each setting its own footer and scene). The program holds no other class of machine 66, so
    /// nothing sets them apart from the default parameters.
    /// </summary>
    public class Slot66Params : DefaultGraphicsSlotParams
    {
    }
}
