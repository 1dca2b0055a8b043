namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Events
{
    /// <summary>The free spins' end popup's events.</summary>
    public static class EndFreeSpinsPopupEvents
    {
        /// <summary>The end popup is closed.</summary>
        public class Closed
        {
        }
    }
}
