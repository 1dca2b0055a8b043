/*
 * Drives the billing purchase service against a scripted store. PlayStore seeds products and marks
 * them paid, and each test connects a fresh service through Connect before buying. The store
 * refuses a purchase until its product is marked paid, so tests call SetPaid before each purchase
 * they expect to complete. A bought consumable stays in the owned list and blocks a second
 * purchase until Fulfill consumes it. A subscription stays unfulfilled until Fulfill is called on
 * it.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using InAppPurchases;
using InAppPurchases.Android.Common;
using InAppPurchases.GooglePlay;

namespace Android.Tests
{
    public class GooglePlayPurchaseTests
    {
        /// <summary>
        /// Gives the billing service the activity it asks for through IActivity; a newly
        /// constructed one serves the tests.
        /// </summary>
        sealed class Host : IActivity
        {
            public Activity Activity { get; } = new Activity();
        }

        /// <summary>
        /// Initialize must succeed before Purchase, GetPurchases or Fulfill are used, so the helper
        /// asserts it and fails the test early otherwise.
        /// </summary>
        static async Task<GooglePlayPurchaseService> Connect()
        {
            var service = new GooglePlayPurchaseService(new GooglePlayBillingService(new Host()));
            Assert.True(await service.Initialize());
            return service;
        }

        [Fact]
        public async Task PurchaseIsRefusedUnpaidAndCompletesOnlyOncePaidThenIsConsumed()
        {
            PlayStore.AddProduct("coins_100", "inapp", "$0.99", 990000, "USD");
            var service = await Connect();

            // While the product is not marked paid, the store's answer reads as a user cancel and
            // no token is issued.
            var refused = await service.Purchase("coins_100");
            Assert.Equal(PurchaseStatus.UserCanceled, refused.Status);
            Assert.Null(refused.PurchaseToken);

            // The unconsumed-product test calls this again before its second purchase, so each
            // purchase expected to go through is preceded by its own SetPaid.
            PlayStore.SetPaid("coins_100");
            var bought = await service.Purchase(new GooglePlayPurchaseParameters("coins_100", "account-1"));
            Assert.Equal(PurchaseStatus.Purchased, bought.Status);
            Assert.Equal(SkuType.InApp, bought.SkuType);
            Assert.Equal("account-1", bought.ObfuscatedUserId);
            Assert.False(string.IsNullOrEmpty(bought.PurchaseToken));
            Assert.Contains(await service.GetPurchases(SkuType.InApp), p => p.ProductName == "coins_100");

            // Fulfilling a consumable consumes it: it leaves the owned list, and a second Fulfill
            // of the same purchase returns false.
            Assert.True(await service.Fulfill(bought));
            Assert.DoesNotContain(await service.GetPurchases(SkuType.InApp), p => p.ProductName == "coins_100");
            Assert.False(await service.Fulfill(bought));
        }

        [Fact]
        public async Task ProductMissingFromTheStoreFailsAsUnavailable()
        {
            var service = await Connect();

            var purchase = await service.Purchase("not_listed");

            Assert.Equal(PurchaseStatus.Failed, purchase.Status);
            Assert.Equal(PurchaseError.ProductIsNotAvalable, purchase.Error);
            Assert.False(await service.IsAvailable("not_listed"));
        }

        [Fact]
        public async Task SecondPurchaseOfAnUnconsumedProductFailsAsUnfulfilled()
        {
            PlayStore.AddProduct("gems_10", "inapp", "$1.99", 1990000, "USD");
            var service = await Connect();
            PlayStore.SetPaid("gems_10");
            Assert.Equal(PurchaseStatus.Purchased, (await service.Purchase("gems_10")).Status);

            PlayStore.SetPaid("gems_10");
            var again = await service.Purchase("gems_10");

            Assert.Equal(PurchaseStatus.Failed, again.Status);
            Assert.Equal(PurchaseError.ProductIsUnfulfilled, again.Error);
        }

        [Fact]
        public async Task PaidSubscriptionIsAcknowledgedOnFulfil()
        {
            PlayStore.AddProduct("vip_monthly", "subs", "$4.99", 4990000, "USD");
            var service = await Connect();
            PlayStore.SetPaid("vip_monthly");

            var subscription = await service.Purchase("vip_monthly");
            Assert.Equal(SkuType.Subscription, subscription.SkuType);
            Assert.True(await service.IsUnfulfilled("vip_monthly"));

            Assert.True(await service.Fulfill(subscription));
            Assert.False(await service.IsUnfulfilled("vip_monthly"));
        }
    }
}
