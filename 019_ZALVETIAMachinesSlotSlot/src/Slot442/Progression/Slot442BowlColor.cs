/*
 * The enum numbers 0 and 1 differ from the Value strings "11" and "12".
 */
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Progression
{
    public enum Slot442BowlColor
    {
        [Value("11")]
        Green = 0,

        [Value("12")]
        Orange = 1
    }
}
