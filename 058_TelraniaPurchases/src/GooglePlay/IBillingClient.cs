using System;
using System.Threading.Tasks;
using Telrania.Purchases.GooglePlay.Models;

namespace Telrania.Purchases.GooglePlay {
    
    /// <summary>
    /// Wraps the Play billing connection; StartConnection must succeed before queries, purchases or
    /// acknowledgement are used.
    /// </summary>
    public interface IBillingClient {
        
        /// <summary>
        /// Check this before calling the query methods; Closed follows EndConnection.
        /// </summary>
        ConnectionState ConnectionState { get; }
        
        /// <summary>
        /// occurs when Purchase was updated
        /// Play market will call this event only if connection is still alive and user initiated the current purchase attempt
        /// </summary>
        event Action<PurchasesBillingResult> PurchasesUpdated;
        
        /// <summary>
        /// call when you want to connect to Play market
        /// </summary>
        /// <returns></returns>
        Task<BillingResult> StartConnection();
        
        /// <summary>
        /// close connection with Play market and free all resouces
        /// </summary>
        /// <returns></returns>
        void EndConnection();
        
        /// <summary>
        /// asynchronous (query) operation to get all purchases by type (<see cref="ProductType"/>)
        /// </summary>
        /// <param name="productType">type of product that need (<see cref="ProductType"/></param>
        /// <returns></returns>
        Task<PurchasesBillingResult> QueryPurchasesAsync(string productType);
        
        /// <summary>
        /// asynchronous (query) operation to get all <see cref="ProductDetails"/> by products ids
        /// </summary>
        /// <param name="productIds">collection of all ids</param>
        /// <param name="productType">type of products that we want to get ether <see cref="ProductType.InApp"/> or <see cref="ProductType.Subs"/></param>
        /// <returns></returns>
        Task<QueryProductDetailsResult> QueryProductDetailsAsync(
            System.Collections.Generic.IEnumerable<string> productIds,
            string productType);
        
        /// <summary>
        /// Purchase flow 
        /// 
        /// 1) Android will send <see cref="PurchasesUpdated"/> delegate on successful Purchase or error
        /// 2) Result of this method <see cref="BillingResult"/> provide short information regarding the operation performing.
        /// Possible useful response codes are <see cref="ResponseCode.Ok"/>  or <see cref="ResponseCode.ItemAlreadyOwned"/>
        /// </summary>
        /// <param name="billingParameters">all parameters that are required to pass into the Play market in order to acquire purchase</param>
        /// <returns>result of operation</returns>
        BillingResult LaunchBillingFlow(BillingFlowParams billingParameters);
        
        /// <summary>
        /// asynchronous operation (command) to confirm the purchase (if it wasn't confirmed purchase will be automatically refunded to user)
        /// </summary>
        /// <param name="purchaseToken">purchaseToken from the purchase</param>
        /// <returns></returns>
        Task<AcknowledgePurchaseResult> AcknowledgePurchase(string purchaseToken);

        /// <summary>
        /// Command for consuming previously purchased product.
        /// This operating is second part of ConsumeInAppProduct process. The common flow requires two consecutive operation.
        /// (Acquire Purchase Token, Consume purchase token)
        /// Consumption task associated with each purchased product on consumable product this item can be successfuly re-purchased.
        /// This product type useful for coins/gems/lifes and all other things that should be spend in short periond of time in game.
        /// </summary>
        /// <param name="purchaseToken">token of already purchased product</param>
        /// <returns>ConsumeInAppProductResult contains two fields: Result of operation, and potensial error code. Do not omit to check first then second fileds</returns>
        Task<ConsumePurchaseResult> ConsumeAsync(string purchaseToken);
        
        /// <summary>
        /// getter for features that are supported
        /// </summary>
        /// <param name="feature">need to be selected from: <see cref="FeatureType"/> </param>
        /// <returns></returns>
        BillingResult IsFeatureSupported(string feature);
    }
}
