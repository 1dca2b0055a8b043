using System.Collections.Generic;
using Slots.Common.API.Model.Payments;

namespace Slots.Common.PaymentsV2
{
    /// <summary>
    /// Makes a transaction update's request from the store's own parameters of a purchase.
    /// </summary>
    public interface IUpdateTransactionRequestProvider
    {
        UpdateTransactionRequest GetUpdateTransactionRequest(IDictionary<string, string> storeSpecificParams);
    }
}
