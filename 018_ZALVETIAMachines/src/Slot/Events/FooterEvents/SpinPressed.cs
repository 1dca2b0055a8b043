namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player pressed the footer's spin button.</summary>
    public class SpinPressed
    {
        /// <summary>Set by a listener that took the press for itself (the open auto spins' panel closes on it).</summary>
        public bool Handled { get; set; }
    }
}
