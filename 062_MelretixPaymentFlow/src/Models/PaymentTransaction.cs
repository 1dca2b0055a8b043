/*
 * Maps a payments TransactionInfo into a ticket, a wrapped TransactionDetails and a list of
 * bundles built from each key and value in bundleDetails.
 */
using System.Collections.Generic;
using System.Linq;
using Melretix.Payments.Models.Transactions;

namespace Melretix.PaymentFlow.Models
{
    public class PaymentTransaction
    {
        public long TransactionTicket { get; internal set; }
        public TransactionDetails TransactionDetails { get; internal set; }
        public List<BundleDetails> Bundles;

        /// <summary>
        /// Leaves every member at its default, so Bundles is null on this path.
        /// </summary>
        internal PaymentTransaction()
        {
        }

        internal PaymentTransaction(TransactionInfo info)
        {
            TransactionTicket = info.transactionTicket;
            TransactionDetails = new TransactionDetails(info.transactionDetails);
            // A null bundleDetails gives an empty list rather than null.
            Bundles = info.transactionDetails.bundleDetails?.Select(bundle => new BundleDetails(bundle.Key, bundle.Value)).ToList() ??
                      new List<BundleDetails>();
        }
    }
}
