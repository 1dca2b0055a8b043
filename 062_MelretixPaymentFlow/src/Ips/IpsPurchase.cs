/*
 * Defines a purchase with no store data: it has empty unique keys and values, always reports valid
 * and always has the product type. It also carries a ticket between updates and an internal
 * failure flag.
 */
using System;
using System.Collections.Generic;
using InAppPurchases;
using Melretix.Payments.Models.Transactions;

namespace Melretix.PaymentFlow.Ips
{
    public class IpsPurchase : Purchase
    {
        public override string[] GetUniqueKeys() => Array.Empty<string>();

        public override IDictionary<string, string> GetValues() => new Dictionary<string, string>();

        public override bool IsValid => true;

        public override PurchaseType PurchaseType => PurchaseType.Product;

        public long? TransactionTicket { get; set; }

        /// <summary>
        /// Set by IpsTransactionsFacade on an HTTP 400 response, so the service facade drops this
        /// purchase from recovery.
        /// </summary>
        internal bool Failed { get; set; }
    }
}
