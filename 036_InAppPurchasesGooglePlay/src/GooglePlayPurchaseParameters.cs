/*
 * Carries a product name and an optional user identifier for a purchase, rejecting a null or empty
 * product name at construction.
 */
using System;

namespace InAppPurchases.GooglePlay
{
    public class GooglePlayPurchaseParameters : PurchaseParameters
    {
        public GooglePlayPurchaseParameters(string productName, string userIdentifier = null)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }
            
            UserIdentifier = userIdentifier;
            ProductName = productName;
        }

        public string UserIdentifier { get; set; }
    }
}
