using System;

namespace Telrania.Purchases.EPayments.AppleDtc
{
    /// <summary>
    /// The ePayments store reached through the payment web page: purchases open in the browser and
    /// come back by deep link. PurchaseUpdated is raised when a deep link reports a paid purchase
    /// that is not the one in progress.
    /// </summary>
    public interface IAppleDtcSdk : IEPaymentsSdk, IDisposable
    {
        event Action PurchaseUpdated;
    }
}
