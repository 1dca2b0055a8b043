/*
 * Purchase service for EPayments purchases that also accepts an authentication token through
 * AuthorizeAsync and exposes the current token.
 */
using System.Threading.Tasks;

namespace InAppPurchases.EPayments
{
    public interface IEPaymentsPurchaseService<TPurchase> : IPurchaseService<TPurchase> where TPurchase : EPaymentsPurchase
    {
        Task AuthorizeAsync(string authenticationToken);
        string AuthenticationToken { get; }
    }
}
