/*
 * Five native planes for one frame, each embedded by value in declared order.
 */
namespace Evtero.Video.Bink
{
    public struct BINKFRAMEPLANESET
    {
        public BINKPLANE YPlane;
        public BINKPLANE cRPlane;
        public BINKPLANE cBPlane;
        public BINKPLANE APlane;
        public BINKPLANE HPlane;
    }
}
