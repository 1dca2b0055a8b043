/*
 * Read-only view of EPayments settings, exposing only the locale code.
 */
namespace InAppPurchases.EPayments
{
    public interface IEpaymentsSettings
    {
        string Locale { get; }
    }
}
