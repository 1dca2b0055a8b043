/*
 * Wraps the payments model of the same name and exposes its lower-case fields as read-only
 * properties; IsOffer reads the offer field. Each property reads the wrapped object on every
 * access instead of copying it, so changes to that object show through. The constructor does not
 * check its argument, so a null argument only surfaces when a property is read.
 */
using Melretix.Payments.Models.Transactions;

namespace Melretix.PaymentFlow.Models
{
    public class TransactionDetails
    {
        private readonly Melretix.Payments.Models.Transactions.TransactionDetails _transactionDetails;

        public TransactionDetails(Melretix.Payments.Models.Transactions.TransactionDetails transactionDetails)
        {
            _transactionDetails = transactionDetails;
        }

        public int TransactionSourceTypeId => _transactionDetails.transactionSourceTypeId;
        public int PaymentPageId => _transactionDetails.paymentPageId;
        public int PaymentOptionId => _transactionDetails.paymentOptionId;
        public int PaymentPageTypeId => _transactionDetails.paymentPageTypeId;
        public long PaymentPageAttributeId => _transactionDetails.paymentPageAttributeId;
        public long UserId => _transactionDetails.userId;
        public double Cost => _transactionDetails.cost;
        public long SrPoints => _transactionDetails.srPoints;
        public double TotalRewards => _transactionDetails.totalRewards;
        public bool IsOffer => _transactionDetails.offer;
    }
}
