/*
 * Stop footer whose skip runs the base handling and then clears _isSkip, so the skip flag does not
 * stay set.
 */
using ReelsEngine;
using ZALVETIA.Machines.Slot.Footer;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    internal class CabaretFooter : SpinStopFooter
    {
        public CabaretFooter(bool autoSpinEnabled, IEventAggregator eventAggregator) : base(autoSpinEnabled, eventAggregator) { }

        public override void ToSkip()
        {
            base.ToSkip();
            _isSkip = false;
        }
    }
}
