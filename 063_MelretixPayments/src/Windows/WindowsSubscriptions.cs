/*
 * Public result of GetUserSubscriptionAsync. The array is the reply DTO's own reference, not a
 * copy.
 */
namespace Melretix.Payments.Windows
{
    public class WindowsSubscriptions
    {
        public string[] StoreProductIds { get; set; }
    }
}
