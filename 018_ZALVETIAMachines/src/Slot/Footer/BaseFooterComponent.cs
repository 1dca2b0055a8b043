using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>The slot component that owns the footer: the game and other parts reach the footer through it.</summary>
    public abstract class BaseFooterComponent : SlotComponent
    {
        /// <summary>The footer, made when the component loads.</summary>
        public SpinStopFooter Footer => _footer;

        protected SpinStopFooter _footer;

        /// <summary>Puts the footer in free spins mode or out of it.</summary>
        public void SetFreeSpinsMode(bool isFreeSpins)
        {
            _footer?.SetFreeSpinMode(isFreeSpins);
        }
    }
}
