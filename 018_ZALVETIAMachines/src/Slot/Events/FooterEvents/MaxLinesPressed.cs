namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player pressed the footer's max button (all lines at the highest bet, then a spin).</summary>
    public class MaxLinesPressed
    {
    }
}
