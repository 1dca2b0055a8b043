/*
 * Reuses the billing result's response code and debug message and adds no fields of its own.
 */
namespace Telrania.Purchases.GooglePlay.Models
{
    public class AcknowledgePurchaseResult : BillingResult
    {
    }
}
