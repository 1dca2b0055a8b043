/*
 * Each member reads MachineEnvironment.Footer at call time, so calls reach whatever footer the
 * footer component has put there by then.
 */
using Slots.Common.SlotUi.Footer;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    /// <summary>Passes the slot's footer (put in by the footer component) on as ISpinStopFooter.</summary>
    public class SpinStopFooterDecoratorComponent : SlotComponent, ISpinStopFooter
    {
        public ISlotFooter SlotFooter => MachineEnvironment.Footer.SlotFooter;

        /// <summary>
        /// IsDisposed reports true while the environment holds no footer, so a caller can test it
        /// first; the other members dereference Footer directly and need one to be held.
        /// </summary>
        public bool IsDisposed => MachineEnvironment.Footer?.IsDisposed ?? true;

        public void ToIdleSpin() => MachineEnvironment.Footer.ToIdleSpin();

        public void ToBusySpin() => MachineEnvironment.Footer.ToBusySpin();

        public void ToBusyStop() => MachineEnvironment.Footer.ToBusyStop();

        public void SetBet(long bet) => MachineEnvironment.Footer.SetBet(bet);

        public void SetTotalBet(long totalBet) => MachineEnvironment.Footer.SetTotalBet(totalBet);

        public void SetFreeSpinMode(bool isFreeSpins) => MachineEnvironment.Footer.SetFreeSpinMode(isFreeSpins);

        public void SetReSpinMode(bool isReSpins) => MachineEnvironment.Footer.SetReSpinMode(isReSpins);

        public void SetFreeSpinsCounter(int freeSpinsLeft, int totalFreeSpins, int multiplier) =>
            MachineEnvironment.Footer.SetFreeSpinsCounter(freeSpinsLeft, totalFreeSpins, multiplier);

        /// <summary>
        /// freeSpinsWin defaults to 0 and is a double, unlike the long win.
        /// </summary>
        public void SetWin(long win, double freeSpinsWin = 0) => MachineEnvironment.Footer.SetWin(win, freeSpinsWin);

        public void ResetWin() => MachineEnvironment.Footer.ResetWin();
    }
}
