namespace Slots.Common.Payments
{
    /// <summary>
    /// Where a purchase was started, reported with the transaction.
    /// </summary>
    public enum TransactionSource
    {
        TtbSpins,
        TtbCoins
    }
}
