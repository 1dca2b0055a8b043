namespace Slots.Common.Payments.Model
{
    /// <summary>
    /// The payment page that unlocks the full vault, as the vault's events hand it on.
    /// </summary>
    public class PaymentPageLppcModel
    {
    }
}
