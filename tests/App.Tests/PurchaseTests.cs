/*
 * Buys a Google Play product through the started app's container and checks the outcome. The
 * purchase must end as canceled by the user and unverified, raise the failure event once, and
 * reach an observer registered in a child scope exactly once.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using Autofac;
using InAppPurchases;
using InAppPurchases.GooglePlay;
using Slots.Common.PaymentsV2.NPS;
using StandIns;

namespace App.Tests
{
    public class PurchaseTests
    {
        /// <summary>The test's own observer of the app's Google Play payments.</summary>
        private sealed class Observer : IGooglePlayPurchaseObserver
        {
            /// <summary>
            /// Only final results are kept; OnPaymentInProcess ignores the in-between states.
            /// </summary>
            public readonly List<Payment<GooglePlayPurchase, PaymentExtra>> Results = new List<Payment<GooglePlayPurchase, PaymentExtra>>();

            public void OnPaymentInProcess(Payment<GooglePlayPurchase, PaymentExtra> payment)
            {
            }

            public void OnPaymentResult(Payment<GooglePlayPurchase, PaymentExtra> payment) => Results.Add(payment);
        }

        [Fact]
        public async Task A_Google_Play_purchase_through_the_apps_container_ends_unpaid_and_its_observer_hears_it()
        {
            // The price is given in micros: $1.99 × 1,000,000 = 1990000.
            PlayStore.AddProduct("coins_250", BillingClient.SkuType.Inapp, "$1.99", 1990000, "USD");
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var observer = new Observer();
                // The payment service is resolved from this child scope, the scope where the
                // observer is registered as IGooglePlayPurchaseObserver.
                using var scope = container.BeginLifetimeScope(b => b.RegisterInstance(observer).As<IGooglePlayPurchaseObserver>());
                var payments = scope.Resolve<IPaymentService<PaymentExtra>>();
                var failed = 0;
                payments.PurchaseFailed += _ => failed++;

                var payment = await payments.Buy("coins_250", new PaymentExtra { TransactionId = "1" });

                Assert.Equal(PurchaseStatus.UserCanceled, payment.Purchase.Status);
                Assert.NotEqual(VerifyStatus.Verified, payment.VerifyStatus);
                Assert.Equal(1, failed);
                // Assert.Same checks that the observer was handed the very payment object that Buy
                // returned, not merely an equal one.
                Assert.Same(payment, Assert.Single(observer.Results));
            }
            finally
            {
                activity.Finish();
            }
        }
    }
}
