/*
 * Adjusts the free-fall footer for this slot. Skip handling ignores a result whose single win line
 * has LineIndex 0, matching the empty line animation the action plan builder gives that case. The
 * SandFallShow and GiantIconShow messages sent during the bang cascade put the footer into busy
 * spin and run its internal skip.
 */
using ZALVETIA.Machines.Slot.Footer;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    internal class Slot93FreeFallFooterComponent: FreeFallFooterComponent, IListener<Slot93Events.SandFallShow>, IListener<Slot93Events.GiantIconShow>
    {
        protected override void ToSkip(SpinResponse current, SpinResponse previous)
        {
            if (current.WinLines.Count == 1 && current.WinLines[0].LineIndex == 0)
                return;

            base.ToSkip(current, previous);
        }

        public void Handle(Slot93Events.SandFallShow message)
        {
            _freeFallFooter.ToBusySpin();
        }

        public void Handle(Slot93Events.GiantIconShow message)
        {
            ToSkipInternal();
        }
    }
}
