/*
 * Plain event payload with a duration and a hide flag, both set by the constructor and both
 * publicly writable.
 */
namespace ZALVETIA.Machines.Slot.SlotCommon.Slot144.SlotEvents
{
    internal class CollapseIconsEvent 
    {
        public bool Hide;
        public int Duration;

        public CollapseIconsEvent(int duration, bool hide)
        {
            Duration = duration;
            Hide = hide;
        }
    }
}
