/*
 * Envelope around API results. Every caller here reads result and ignores resultCode.
 */
namespace Melretix.Payments.Models.Transactions
{
    public class TransactionResponseModel<T>
    {
        public int resultCode;
        public T result;
    }
}
