namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Events
{
    /// <summary>The free spins' start popup's events.</summary>
    public static class StartFreeSpinsPopupEvents
    {
        /// <summary>The start popup is shown.</summary>
        public class Opened
        {
        }
    }
}
