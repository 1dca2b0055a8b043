using System;

#nullable enable

namespace Melretix.Payments.Amazon
{
    /// <summary>
    /// Amazon AppStore user subscriptions response
    /// </summary>
    public class AmazonSubscriptions
    {
        /// <summary>
        /// List of user's active subscriptions
        /// </summary>
        public String[] ReceiptIds { get; set; } = null!;
    }
}
