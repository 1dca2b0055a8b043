/*
 * Ticket and details of a transaction, carried in TransactionStatus.transactionInfo.
 */
namespace Melretix.Payments.Models.Transactions
{
    public class TransactionInfo
    {
        public long transactionTicket;
        public TransactionDetails transactionDetails;
    }
}
