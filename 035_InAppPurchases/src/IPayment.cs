/*
 * Payment record for a product that pairs the purchase with caller-supplied extra data of type
 * TExtra, its verification status, and separate error and warning codes, each with a text
 * description.
 */
namespace InAppPurchases
{
    public interface IPayment<TExtra> where TExtra : class, new()
    {
        string ProductName { get; set; }
        Purchase Purchase { get; }
        PurchaseType PurchaseType { get; }
        TExtra Extra { get; set; }
        VerifyStatus VerifyStatus { get; set; }
        PaymentError Error { get; set; }
        string ErrorDescription { get; set; }
        PaymentWarning Warning { get; set; }
        string WarningDescription { get; set; }

        string ToString();
    }
}
