/*
 * Holds two enums: respin modes with string values, and sticky icon default states.
 */
using Evtero.Ext;
using System.ComponentModel;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins
{
    /// <summary>
    /// DefaultValue is metadata only; default(Slot442ReSpinMode) is still Green, because Green is 0
    /// and None is 3.
    /// </summary>
    [DefaultValue(Slot442ReSpinMode.None)]
    public enum Slot442ReSpinMode
    {
        [Value("0")]
        Green = 0,
        [Value("1")]
        Orange = 1,
        [Value("2")]
        Both = 2,
        [Value("none")]
        None = 3
    }

    public enum Slot442StickyIconDefaultState
    {
        Static, GoldStatic, LinkStatic, PlusStatic
    }
}
