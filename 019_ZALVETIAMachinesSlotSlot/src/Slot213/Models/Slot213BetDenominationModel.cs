namespace ZALVETIA.Machines.Slot.Slot.Slot213.Models
{
    /// <summary>
    /// One bet tier of the denomination feature: the bet values from MinValue to MaxValue, its bet id and its
    /// (1-based) state on the jackpot panel.
    /// </summary>
    internal class Slot213BetDenominationModel
    {
        public long MinValue { get; set; }

        public long MaxValue { get; set; }

        public int State { get; set; }

        public int Id { get; set; }
    }
}
