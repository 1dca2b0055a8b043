/*
 * Base payment service that reports its store type and whether payments can be made, raises
 * RequestingRecovery with an afterDelay flag, and runs recovery for all products or one product
 * under a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace InAppPurchases
{
    public interface IPaymentService : IDisposable
    {
        PurchaseType PurchaseType { get; }
        bool CanMakePayments { get; }

        event RequestingRecoveryDelegate RequestingRecovery;

        Task<bool> Initialize();

        Task<bool> RunRecovery(CancellationToken token);
        Task<bool> RunRecovery(string productName, CancellationToken token);
    }
}
