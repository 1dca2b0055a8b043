using Slots.Common.SlotUi.Footer;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>The footer as the slot's workers drive it: its scene, its spin button's states the bet and the win it shows.</summary>
    public interface ISpinStopFooter
    {
        ISlotFooter SlotFooter { get; }

        /// <summary>Whether the footer's component has unloaded it.</summary>
        bool IsDisposed { get; }

        void ToIdleSpin();

        void ToBusySpin();

        void ToBusyStop();

        void SetBet(long bet);

        void SetTotalBet(long totalBet);

        void SetFreeSpinMode(bool isFreeSpins);

        void SetReSpinMode(bool isReSpins);

        /// <summary>The free spins' counter: the spins left, of the total, at the free spins' multiplier (408's start).</summary>
        void SetFreeSpinsCounter(int freeSpinsLeft, int totalFreeSpins, int multiplier);

        void SetWin(long win, double freeSpinsWin = 0);

        void ResetWin();
    }
}
