/*
 * Nudge directions, each tagged through the Value attribute with a lowercase string.
 */
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Model.Nudge
{
    public enum Slot421NudgeDirection
    {
        [Value("down")]
        Down,
        [Value("up")]
        Up
    }
}
