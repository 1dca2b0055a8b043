/*
 * These are the footer variants a slot's parameters choose from. DefaultGraphicsSlotParams starts
 * with Simple.
 */
namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>The kind of footer (spin panel) a slot shows.</summary>
    public enum FooterType
    {
        /// <summary>
        /// Simple is first, so its value is zero, which is also what an unset FooterType field
        /// holds.
        /// </summary>
        Simple,
        Mobile,
        BigButtons,
        DoubleButtons,
        Fixed,
        Free,
        Grid,
        MachineName,
        MegaWays,
        MiniFooter,
        MultipleWins,
        Rapid,
        SecondItemWin,
        Separated,
        Stop,
        T7,
        Wager,
        WinUpdatable,
        MaasButton,
        AutoSpinFooterWithTotalWin,
        FooterComponent103WithoutLines,
        FooterComponentWithReSpin,
        FooterWithSuperSpinButton,
        SLOT_WITH_TOTAL_WIN_WITHOUT_LINES,
        Slot128,
        Slot424
    }
}
