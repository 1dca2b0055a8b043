#nullable enable

namespace Melretix.Payments.Models.Transactions
{
    /// <summary>
    /// Transactions: detailed information about transaction bundle
    /// </summary>
    public class TransactionBundleInfo
    {
        ///<summary>
        ///Transactions: number of products awarded to user
        ///</summary>
        public long quantity;

        ///<summary>
        ///Transactions: multiplier of points(group, bundle, option) applied for this quantity
        ///</summary>
        public double paymentMultiplier;

        ///<summary>
        ///Transactions: sale discount value for transaction
        ///</summary>
        public double saleDiscount;

        ///<summary>
        ///Transactions: total quantity of products that would be rewarded without sale multipliers
        ///</summary>
        public long quantityWithoutDiscount;

        ///<summary>
        ///Transactions: is product was rewarded to user
        ///</summary>
        public bool rewarded;

        ///<summary>
        ///Transactions: Additional info about sku
        ///</summary>
        public object? additionalData;

        ///<summary>
        ///Transactions: Reward-Result info (JSON) in respect to product
        ///              <message>null is returned if result passed at transaction is not found</message>
        ///</summary>
        public object? rewardResult;
    }
}
