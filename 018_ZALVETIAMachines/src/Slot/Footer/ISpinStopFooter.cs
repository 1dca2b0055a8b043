using Slots.Common.SlotUi.Footer;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>The footer as the slot's workers drive it: its scene and its spin button's states.</summary>
    public interface ISpinStopFooter
    {
        ISlotFooter SlotFooter { get; }

        void ToIdleSpin();

        void ToBusySpin();

        void ToBusyStop();
    }
}
