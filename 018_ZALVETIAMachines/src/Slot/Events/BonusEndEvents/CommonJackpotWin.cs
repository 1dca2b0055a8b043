namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class BonusEndEvents
    {
        /// <summary>A feature's jackpot or coins prize is won (a wheel feature's prize, or its mystery game).</summary>
        public class CommonJackpotWin
        {
        }
    }
}
