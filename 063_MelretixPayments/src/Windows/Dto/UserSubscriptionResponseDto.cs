/*
 * Deserialization target for the user subscription reply, copied into
 * WindowsSubscriptions.StoreProductIds.
 */
namespace Melretix.Payments.Windows.Dto
{
    internal class UserSubscriptionResponseDto
    {
        public string[] storeProductIds;
    }
}
