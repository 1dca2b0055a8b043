namespace ZALVETIA.Common.UI.UserInterface.ColumbusStrike.PaymentPage
{
    /// <summary>
    /// How the booster payment page closed: closed (the default, a close without buying) or bought. Nothing
    /// reads it; its values are invented.
    /// </summary>
    public enum BuyBoosterResult
    {
        Closed,
        Bought
    }
}
