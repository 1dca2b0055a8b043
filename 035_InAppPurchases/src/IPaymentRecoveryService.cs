/*
 * Disposable service that runs payment recovery, optionally after a delay.
 */
using System;
using System.Threading.Tasks;

namespace InAppPurchases
{
    public interface IPaymentRecoveryService : IDisposable
    {
        Task Run(bool afterDelay = false);
    }
}
