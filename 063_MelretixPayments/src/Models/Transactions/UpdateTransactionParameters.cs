using JetBrains.Annotations;

namespace Melretix.Payments.Models.Transactions
{
    /// <summary>
    /// Parameters
    /// </summary>
    [PublicAPI]
    public abstract class UpdateTransactionParameters
    {
        /// <summary>
        /// Unique payment_method that will be identified
        /// </summary>
        public PaymentMethod PaymentMethod;

        /// <summary>
        /// event-driven paymnet type
        /// </summary>
        public int? PaymentTypeId;

        /// <summary>
        /// Payment transaction ticket
        /// </summary>
        public long? TransactionTicket;

        /// <summary>
        /// recovery mode will not give balance
        /// </summary>
        public bool Recovery;

        /// <summary>
        /// Override it to insert platform-specific parameters
        /// </summary>
        internal abstract void ApplyPlatformSpecificParameters(Telrania.Http.Utils.UriQueryBuilder queryBuilder);
    }
}
