namespace ZALVETIA.Machines.Shared.Maas.Model.Bet
{
    /// <summary>
    /// A bet's value and its kind.
    /// </summary>
    public class TypedBetModel
    {
        public long Value { get; set; }

        public BetType BetType { get; set; }
    }
}
