namespace Slots.Common.API.Model.Machine.Jackpot
{
    /// <summary>
    /// One jackpot of the JACKPOTS feature: its id and its value (the bet's multiplier).
    /// </summary>
    public class JackpotItemMessage
    {
        public int Id { get; set; }

        public long Value { get; set; }
    }
}
