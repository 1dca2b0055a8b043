namespace ZALVETIA.Machines.Shared.Maas.Model.Bet
{
    /// <summary>
    /// A bet's kind.
    /// </summary>
    public enum BetType
    {
        None,
        Regular,
        Coin,
        REGULAR,
        TYPED_BET
    }
}
