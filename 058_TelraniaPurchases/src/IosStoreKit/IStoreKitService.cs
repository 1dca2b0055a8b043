using System;
using System.Threading.Tasks;
using Telrania.Purchases.IosStoreKit.Models;

namespace Telrania.Purchases.IosStoreKit
{
    /// <summary>
    /// StoreKit bridge; the results of AddPayment arrive through TransactionsUpdated, and each
    /// transaction must be finished with FinishTransaction.
    /// </summary>
    public interface IStoreKitService
    {
        /// <summary>
        ///     occurs when payments were changed (e.g new transactions succeeded)
        /// </summary>
        event Action<SkPaymentTransaction[]> TransactionsUpdated;

        /// <summary>
        ///     occurs when transactions were removed
        /// </summary>
        event Action<SkPaymentTransaction[]> RemovedTransactions;

        /// <summary>
        ///     indicates if payments allowed on this device
        /// </summary>
        bool CanMakePayments { get; }

        /// <summary>
        ///     gets store front information for the current user. Should be used before <see cref="GetProducts" /> method to
        /// query supported region 
        /// </summary>
        /// <returns>storefront information about user country</returns>
        Task<SkStorefront> GetStorefront();

        /// <summary>
        ///     all transactions that are not handled by the game. Should be checked and processed at game launch
        /// </summary>
        /// <returns>transactions that are still being processed by apple</returns>
        SkPaymentTransaction[] GetTransactions();

        /// <summary>
        ///     gets iventory of all purchases by specific ids that are stored in AppStore
        /// </summary>
        /// <param name="ids">
        ///     collection of product ids as it's registered in AppStore. Final inventory will contain commerse
        /// information aboute product like name, currency code, product cost, etc.
        /// </param>
        /// <returns>products inventory</returns>
        Task<ProductsResult> GetProducts(string[] ids);

        /// <summary>
        ///     key method that MUST be called in order to start perform purchase ritual
        ///     This is async method that will send over event <see cref="TransactionsUpdated" /> when payment is processing
        ///     and few important additional steps before payment will be marked as commited
        /// </summary>
        /// <param name="payment"></param>
        void AddPayment(SkPayment payment);

        /// <summary>
        ///     Method that allow confirming the purchase
        /// </summary>
        /// <param name="transaction"></param>
        void FinishTransaction(SkPaymentTransaction transaction);
        
        /// <summary>
        /// Get the base64 encoded file URL to an App Store sandbox/Production receipt for the current user without refreshing the AppStore receipt.
        /// </summary>
        /// <returns></returns>
        string GetBase64Receipt();
        
    }
}
