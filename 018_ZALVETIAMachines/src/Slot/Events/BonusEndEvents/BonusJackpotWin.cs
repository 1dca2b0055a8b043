namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class BonusEndEvents
    {
        /// <summary>A bonus game (a wheel's jackpot sector) ended with the machine's bonus jackpot.</summary>
        public class BonusJackpotWin
        {
        }
    }
}
