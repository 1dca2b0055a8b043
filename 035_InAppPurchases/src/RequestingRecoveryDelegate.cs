/*
 * Handler for IPaymentService.RequestingRecovery; its flag matches the afterDelay parameter of
 * IPaymentRecoveryService.Run.
 */
namespace InAppPurchases
{
    public delegate void RequestingRecoveryDelegate(bool afterDelay);
}
