using System.Collections.Generic;

#nullable enable

namespace Melretix.Payments.Models.Transactions
{
    /// <summary>
    /// DTO For sending purchase data during transaction creation
    /// </summary>
    public class TransactionDetails
    {
        ///<summary>
        ///Transactions: the source of transaction completion
        ///</summary>
        public int transactionSourceTypeId;

        ///<summary>
        ///Transactions: page Id
        ///</summary>
        public int paymentPageId;

        ///<summary>
        ///Transactions: option Id
        ///</summary>
        public int paymentOptionId;

        ///<summary>
        ///Transactions: page type Id
        ///</summary>
        public int paymentPageTypeId;

        ///<summary>
        ///Transactions: page attribute Id
        ///</summary>
        public long paymentPageAttributeId;

        ///<summary>
        ///Transactions: user who created transaction
        ///</summary>
        public long userId;

        ///<summary>
        ///Transactions: the option price (before all multipliers)
        ///</summary>
        public double cost;

        ///<summary>
        ///Transactions: the amount of sr-points awarded to user after transaction completed
        ///</summary>
        public long srPoints;

        ///<summary>
        ///Transactions: total amount of checkers rewards awarded to user after transaction completed
        ///</summary>
        public double totalRewards;

        ///<summary>
        ///Transactions: indicator whether this transaction is a trial-offer
        ///</summary>
        public bool offer;

        ///<summary>
        ///Transactions: map between product id and product purchase info
        ///</summary>
        public Dictionary<int, TransactionBundleInfo> bundleDetails = new Dictionary<int, TransactionBundleInfo>();
    }
}
