namespace ZALVETIA.Machines.Slot.Events.FooterEvents
{
    /// <summary>The player pressed the footer's stop button (stops the spinning reels at once).</summary>
    public class StopPressed
    {
    }
}
