/*
 * Reply type of the status call and of the update calls in UpdateTransactionApiService,
 * InternalPurchaseApiService and WindowsPaymentsApiService: a status string plus optional
 * transaction info.
 */
namespace Melretix.Payments.Models.Transactions
{
    public class TransactionStatus
    {
        public string status;
        public TransactionInfo transactionInfo;

        /// <summary>
        /// Known values for status, compared as plain strings. Ok and TransactionRejected hold the
        /// same strings as Transaction.Status, so a check against either set matches those
        /// outcomes.
        /// </summary>
        public static class Status
        {
            public const string Ok = "OK";
            public const string InProcess = "IN_PROCESS";
            public const string AlreadyProvided = "ALREADY_PROVIDED";
            public const string FulfilledExternally = "FULFILLED_EXTERNALLY";
            public const string TransactionNotFound = "TRANSACTION_NOT_FOUND";
            public const string ReceiptValidationFailed = "RECEIPT_VALIDATION_FAILED";
            public const string NativeTransactionDuplicated = "NATIVE_TRANSACTION_DUPLICATED";
            public const string TransactionRejected = "TRANSACTION_REJECTED";
            public const string RewardFailed = "REWARD_FAILED";
            public const string Pending = "PENDING";
            public const string UnexpectedError = "UNEXPECTED_ERROR";
            public const string AcknowledgedByUser = "ACKNOWLEDGED_BY_USER";
        }
    }
}
