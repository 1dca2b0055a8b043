using System;

#nullable enable

namespace Melretix.Payments.Amazon.Dto
{
    /// <summary>
    /// Response for get user subscription request
    /// </summary>
    internal class UserSubscriptionResponseDto
    {
        /// <summary>
        /// List of user's active subscriptions
        /// </summary>
        public String[] receiptIds = null!;
    }
}
