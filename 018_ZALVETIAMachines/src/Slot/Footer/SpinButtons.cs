namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>The footer's spin buttons: which of them the footer shows.</summary>
    public static class SpinButtons
    {
        public enum SpinButtonStateIds
        {
            /// <summary>The spin button alone.</summary>
            Default,
            /// <summary>The spin button with the auto spin button beside it.</summary>
            AutoSpin,
            /// <summary>Auto spins run: the button stops them.</summary>
            ActiveAutoSpin,
            /// <summary>Free spins run; the auto spin button waits for them to end.</summary>
            AutoSpinOnFreeSpins,
        }
    }
}
