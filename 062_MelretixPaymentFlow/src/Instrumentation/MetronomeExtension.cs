/*
 * Turns each stage of a payment flow into a debug log line plus a typed event published on an
 * IMetronome, which the using alias below names Logger. Each public extension method writes to the
 * shared static Log and, unless it returns early for an IpsPurchase, builds one event and copies
 * the ticket, product name and page attribute id onto it, through SetProductInfo or direct
 * assignment, before calling Publish. Events derive from PaymentFlowEvent, which carries the SDK
 * identity and those shared fields; failure events derive from PaymentFlowFailEvent, which adds an
 * Exception. Each event class carries an EventName attribute with a snake_case name.
 */
using System;
using InAppPurchases;
using Melretix.Metronome.Abstractions;
using Melretix.Metronome.Abstractions.Attributes;
using Melretix.PaymentFlow.Ips;
using Melretix.PaymentFlow.Models;
using XLog;
using Logger = Melretix.Metronome.Abstractions.IMetronome;

namespace Melretix.PaymentFlow.Instrumentation
{
    internal static class MetronomeExtension
    {
        /// <summary>
        /// A single logger named PaymentFlowService, created at type initialization and shared by
        /// every method in this class.
        /// </summary>
        public static XLog.Logger Log = LogManager.Default.GetLogger("PaymentFlowService");

        /// <summary>
        /// Called once a transaction ticket exists: the ticket is read from info, while the product
        /// name and page attribute id come from info.ProductInfo.
        /// </summary>
        public static void PaymentTransactionCreated(this Logger metronome, PaymentRequestInfo info)
        {
            Log.Debug($"Transaction created - {info.ProductInfo.ToLog()}, TransactionTicket : {info.TransactionTicket}");
            var e = new PaymentTransactionCreatedEvent() { TransactionTicket = info.TransactionTicket };
            e.SetProductInfo(info.ProductInfo);
            metronome.Publish(e);
        }

        /// <summary>
        /// Takes ProductInfo rather than PaymentRequestInfo and sets no ticket, so
        /// TransactionTicket stays null on the event. createStatus and exception are both optional,
        /// so either or both may be null on the published event.
        /// </summary>
        public static void PaymentTransactionCreationFailed(this Logger metronome,
                                                            ProductInfo info,
                                                            string createStatus = null,
                                                            Exception exception = null)
        {
            // exception?.Message keeps the log line intact when no exception is passed; a null
            // status or message prints as empty text.
            Log.Debug($"Transaction creation failed - {info.ToLog()}, createStatus : {createStatus}, Exception : {exception?.Message}");
            var e = new PaymentTransactionCreationFailedEvent { Exception = exception, CreateStatus = createStatus };
            e.SetProductInfo(info);
            metronome.Publish(e);
        }

        /// <summary>
        /// Same shape as PaymentTransactionCreated, with the ticket taken from info and the product
        /// fields from info.ProductInfo.
        /// </summary>
        public static void PaymentTransactionCancelled(this Logger metronome, PaymentRequestInfo info)
        {
            Log.Debug($"Transaction cancelled - {info.ProductInfo.ToLog()}, TransactionTicket : {info.TransactionTicket}");
            var e = new PaymentTransactionCancelledEvent() { TransactionTicket = info.TransactionTicket };
            e.SetProductInfo(info.ProductInfo);
            metronome.Publish(e);
        }

        /// <summary>
        /// The exception is required here but is still read with ?. in the log line, so a null
        /// value only shows as an empty message.
        /// </summary>
        public static void PaymentTransactionCancellationFailed(this Logger metronome,
                                                                PaymentRequestInfo info,
                                                                Exception exception)
        {
            Log.Debug($"Transaction cancellation failed - {info.ProductInfo.ToLog()}, TransactionTicket : {info.TransactionTicket}, Exception : {exception?.Message}");
            var e = new PaymentTransactionCancellationFailedEvent { TransactionTicket = info.TransactionTicket, Exception = exception };
            e.SetProductInfo(info.ProductInfo);
            metronome.Publish(e);
        }

        /// <summary>
        /// Generic so PurchaseType can be taken from the static type argument rather than from the
        /// object. It is therefore set even when purchase stays at its default of null: a call with
        /// TPurchase as IpsPurchase and no purchase still records "IpsPurchase".
        /// </summary>
        public static void ProductPurchaseFailedOnMarket<TPurchase>(this Logger metronome,
                                                                    PaymentRequestInfo info,
                                                                    TPurchase purchase = default,
                                                                    Exception exception = null)
            where TPurchase : Purchase
        {
            Log.Debug($"Purchase FAILED - {info.ProductInfo.ToLog()}, "+
                      $"TransactionTicket : {info.TransactionTicket}, "+
                      $"Exception : {exception?.Message}, "+
                      $"PurchaseErrorDescription : {(purchase as Purchase)?.ErrorDescription}");
            var e = new ProductPurchaseFailedOnMarketEvent
            {
                Purchase = purchase,
                Exception = exception,
                TransactionTicket = info.TransactionTicket,
                PurchaseType = typeof(TPurchase).Name
            };
            e.SetProductInfo(info.ProductInfo);
            metronome.Publish(e);
        }

        public static void ProductPurchased(this Logger metronome, PaymentRequestInfo info, Purchase purchase)
        {
            Log.Debug($"Purchased! - {info.ProductInfo.ToLog()}, " +
                      $"TransactionTicket : {info.TransactionTicket}");

            // An IpsPurchase is only logged and never published as a ProductPurchasedEvent; every
            // other purchase type is published.
            if (purchase is IpsPurchase)
                return;

            var e = new ProductPurchasedEvent { Purchase = purchase, TransactionTicket = info.TransactionTicket };
            e.SetProductInfo(info.ProductInfo);
            metronome.Publish(e);
        }

        public static void ProductPurchaseIsPending(this Logger metronome, PaymentRequestInfo info, Purchase purchase)
        {
            Log.Debug($"Pending Purchase - {info.ProductInfo.ToLog()}, " +
                      $"TransactionTicket : {info.TransactionTicket}");

            // Publishes for every purchase type, including IpsPurchase, unlike ProductPurchased.
            var e = new ProductPurchaseIsPendingEvent { Purchase = purchase, TransactionTicket = info.TransactionTicket };
            e.SetProductInfo(info.ProductInfo);
            metronome.Publish(e);
        }

        public static void ProductPurchaseCancelledByUser(this Logger metronome, PaymentRequestInfo info, Purchase purchase)
        {
            Log.Debug($"Purchase Cancelled By User - {info.ProductInfo.ToLog()}, " +
                      $"TransactionTicket : {info.TransactionTicket}");

            // The event's PurchaseType is computed from this purchase, so purchase must not be
            // null.
            var e = new ProductPurchaseCancelledByUserEvent { Purchase = purchase, TransactionTicket = info.TransactionTicket };
            e.SetProductInfo(info.ProductInfo);
            metronome.Publish(e);
        }

        /// <summary>
        /// Takes the ticket and product name directly instead of PaymentRequestInfo. The page
        /// attribute id is optional, so the event's PageAttributeId is null when the caller omits
        /// it.
        /// </summary>
        public static void PaymentTransactionUpdatedAndInProcess(this Logger metronome,
                                                                long transactionTicket,
                                                                string mobileProductName,
                                                                long? pageAttributeId = null)
        {
            Log.Debug($"Transaction updated - Status: InProcess, TransactionTicket : {transactionTicket}, "+
                      $"MobileProductName : {mobileProductName}");
            metronome.Publish(new PaymentTransactionUpdatedAndInProcessEvent
            {
                TransactionTicket = transactionTicket,
                MobileProductName = mobileProductName,
                PageAttributeId = pageAttributeId
            });
        }

        /// <summary>
        /// status is logged and also copied unchanged into the event's TransactionStatus.
        /// </summary>
        public static void PaymentTransactionSucceeded(this Logger metronome,
                                                    long transactionTicket,
                                                    string mobileProductName,
                                                    string status,
                                                    long? pageAttributeId = null)
        {
            Log.Debug($"Transaction Completed - Status: {status}, TransactionTicket : {transactionTicket}, "+
                      $"MobileProductName : {mobileProductName}");

            metronome.Publish(new PaymentTransactionSucceededEvent
            {
                TransactionTicket = transactionTicket,
                MobileProductName = mobileProductName,
                PageAttributeId = pageAttributeId,
                TransactionStatus = status
            });
        }

        /// <summary>
        /// The ticket is nullable here, so an update failure can be reported before any ticket is
        /// known. status and the page attribute id both default to null.
        /// </summary>
        public static void PaymentTransactionUpdateFailed(this Logger metronome,
                                                        long? transactionTicket,
                                                        string mobileProductName,
                                                        Exception exception,
                                                        string status = null,
                                                        long? pageAttributeId = null)
        {
            // Only the status, ticket and product name are logged; the exception goes to the event
            // alone.
            Log.Debug($"Transaction Update Failed - Status: {status}, TransactionTicket : {transactionTicket}, "+
                      $"MobileProductName : {mobileProductName}");

            // The object initializer runs after the parameterless PaymentFlowFailEvent
            // constructor, so Exception is first null and is then set to the passed exception.
            metronome.Publish(new PaymentTransactionUpdateFailedEvent
            {
                TransactionTicket = transactionTicket, MobileProductName = mobileProductName,
                PageAttributeId = pageAttributeId, Exception = exception, TransactionStatus = status
            });
        }

        /// <summary>
        /// Publishes a failure event with TransactionStatus set and no exception, so the event's
        /// Exception stays null.
        /// </summary>
        public static void PaymentTransactionFailed(this Logger metronome,
                                                    long? transactionTicket,
                                                    string mobileProductName,
                                                    string status,
                                                    long? pageAttributeId = null)
        {
            Log.Debug($"Transaction Failed - Status: {status}, TransactionTicket : {transactionTicket}, "+
                      $"MobileProductName : {mobileProductName}");

            metronome.Publish(new PaymentTransactionFailedEvent
            {
                TransactionTicket = transactionTicket,
                MobileProductName = mobileProductName,
                PageAttributeId = pageAttributeId,
                TransactionStatus = status
            });
        }

        /// <summary>
        /// The ticket is non-nullable here, unlike in the update and failure reports.
        /// </summary>
        public static void PaymentTransactionAcknowledged(this Logger metronome,
                                                        long transactionTicket,
                                                        string mobileProductName)
        {
            Log.Debug($"Transaction Acknowledged - TransactionTicket : {transactionTicket}, "+
                      $"MobileProductName : {mobileProductName}");
            metronome.Publish(new PaymentTransactionAcknowledgedEvent
            {
                TransactionTicket = transactionTicket,
                MobileProductName = mobileProductName
            });
        }

        /// <summary>
        /// The exception is kept on the event but left out of the log line.
        /// </summary>
        public static void PaymentTransactionAcknowledgeFailed(this Logger metronome,
                                                            long transactionTicket,
                                                            string mobileProductName,
                                                            Exception exception)
        {
            Log.Debug($"Transaction Acknowledge FAILED - TransactionTicket : {transactionTicket}, "+
                      $"MobileProductName : {mobileProductName}");

            metronome.Publish(new PaymentTransactionAcknowledgeFailedEvent
            {
                TransactionTicket = transactionTicket,
                MobileProductName = mobileProductName,
                Exception = exception
            });
        }

        /// <summary>
        /// Reads the product name from purchase.ProductName rather than from a ProductInfo, so
        /// purchase must be non-null even when it is an IpsPurchase. An IpsPurchase is logged but
        /// not published.
        /// </summary>
        public static void ProductPurchaseFulfilled(this Logger metronome,
                                                    long? transactionTicket,
                                                    Purchase purchase)
        {
            Log.Debug($"Purchase Fulfilled - TransactionTicket : {transactionTicket}, "+
                      $"MobileProductName : {purchase.ProductName}");

            if (purchase is IpsPurchase)
                return;

            metronome.Publish(new ProductPurchaseFulfilledEvent { TransactionTicket = transactionTicket,
                                                                    MobileProductName = purchase.ProductName,
                                                                    Purchase = purchase });
        }

        /// <summary>
        /// Publishes for every purchase type, including IpsPurchase, unlike
        /// ProductPurchaseFulfilled.
        /// </summary>
        public static void ProductPurchaseFulfillmentFailed(this Logger metronome,
                                                            long? transactionTicket,
                                                            Purchase purchase,
                                                            Exception exception)
        {
            Log.Debug($"Purchase Fulfillment failed - TransactionTicket : {transactionTicket}, "+
                      $"MobileProductName : {purchase.ProductName}");

            metronome.Publish(new ProductPurchaseFulfillmentFailedEvent { TransactionTicket = transactionTicket,
                                                                        MobileProductName = purchase.ProductName,
                                                                        Purchase = purchase,
                                                                        Exception = exception });
        }

        /// <summary>
        /// Shared log suffix. Reading MobileProductName may fill ProductInfo's cached
        /// pageAttributeId fallback when no name was set.
        /// </summary>
        private static string ToLog(this ProductInfo info) =>
            $" ProductName : {info.MobileProductName} PageAttributeId : {info.PageAttributeId}";
    }

    /// <summary>
    /// Base for every event published here. The SDK name and version are fixed, and the ticket,
    /// product name and page attribute id have internal setters, so only this assembly fills them.
    /// </summary>
    public abstract class PaymentFlowEvent : IMetronomeEvent
    {
        public string SdkName => "Melretix.PaymentFlow";
        public string SdkVersion => "5.0.0";
        public long? TransactionTicket { get; internal set; }
        public string MobileProductName { get; internal set; }
        public long? PageAttributeId { get; internal set; }

        /// <summary>
        /// Copies only the product name and page attribute id; TransactionTicket must be assigned
        /// separately by the caller.
        /// </summary>
        internal void SetProductInfo(ProductInfo info)
        {
            MobileProductName = info.MobileProductName;
            PageAttributeId = info.PageAttributeId;
        }
    }

    /// <summary>
    /// Base for failure events. No subclass here declares a constructor, so each one uses the
    /// default null argument, and the extension methods assign Exception in their initializers.
    /// </summary>
    public abstract class PaymentFlowFailEvent : PaymentFlowEvent
    {
        protected PaymentFlowFailEvent(Exception exception = null)
        {
            Exception = exception;
        }

        public Exception Exception { get; internal set; }
    }

    [EventName("payment_transaction_created")]
    public class PaymentTransactionCreatedEvent : PaymentFlowEvent { }

    [EventName("payment_transaction_creation_failed")]
    public class PaymentTransactionCreationFailedEvent : PaymentFlowFailEvent
    {
        public string CreateStatus { get; internal set; }
    }

    [EventName("payment_transaction_cancelled")]
    public class PaymentTransactionCancelledEvent : PaymentFlowEvent { }

    [EventName("payment_transaction_cancellation_failed")]
    public class PaymentTransactionCancellationFailedEvent : PaymentFlowFailEvent { }

    /// <summary>
    /// PurchaseType here is a stored string set from the generic type argument. The purchased,
    /// pending, cancelled and fulfillment events instead compute it from the runtime type of
    /// Purchase.
    /// </summary>
    [EventName("product_purchase_failed_on_market")]
    public class ProductPurchaseFailedOnMarketEvent : PaymentFlowFailEvent
    {
        public Purchase Purchase { get; internal set; }
        public string PurchaseType { get; internal set; }
    }

    [EventName("product_purchased")]
    public class ProductPurchasedEvent : PaymentFlowEvent
    {
        public Purchase Purchase { get; internal set; }
        /// <summary>
        /// Computed on every read from the runtime type of Purchase, so Purchase must be set before
        /// it is read. A subclass instance gives the subclass name, not "Purchase".
        /// </summary>
        public string PurchaseType => Purchase.GetType().Name;
    }

    [EventName("product_purchase_is_pending")]
    public class ProductPurchaseIsPendingEvent : PaymentFlowEvent
    {
        public Purchase Purchase { get; internal set; }
        public string PurchaseType => Purchase.GetType().Name;
    }

    [EventName("product_purchase_cancelled_by_user")]
    public class ProductPurchaseCancelledByUserEvent : PaymentFlowEvent
    {
        public Purchase Purchase { get; internal set; }
        public string PurchaseType => Purchase.GetType().Name;
    }


    [EventName("payment_transaction_updated_and_in_process")]
    public class PaymentTransactionUpdatedAndInProcessEvent : PaymentFlowEvent { }

    [EventName("payment_transaction_succeeded")]
    public class PaymentTransactionSucceededEvent : PaymentFlowEvent
    {
        /// <summary>
        /// Holds the status string passed to PaymentTransactionSucceeded.
        /// </summary>
        public string TransactionStatus { get; internal set; }
    }

    [EventName("payment_transaction_update_failed")]
    public class PaymentTransactionUpdateFailedEvent : PaymentFlowFailEvent
    {
        /// <summary>
        /// Holds the optional status passed to PaymentTransactionUpdateFailed, which may be null.
        /// </summary>
        public string TransactionStatus { get; internal set; }
    }

    [EventName("payment_transaction_failed")]
    public class PaymentTransactionFailedEvent : PaymentFlowFailEvent
    {
        /// <summary>
        /// Holds the status passed to PaymentTransactionFailed; this event has no exception.
        /// </summary>
        public string TransactionStatus { get; internal set; }
    }

    [EventName("payment_transaction_acknowledged")]
    public class PaymentTransactionAcknowledgedEvent : PaymentFlowEvent { }

    [EventName("payment_transaction_acknowledge_failed")]
    public class PaymentTransactionAcknowledgeFailedEvent : PaymentFlowFailEvent { }

    [EventName("product_purchase_fulfilled")]
    public class ProductPurchaseFulfilledEvent : PaymentFlowEvent
    {
        public Purchase Purchase { get; internal set; }
        /// <summary>
        /// Computed the same way as in ProductPurchasedEvent.
        /// </summary>
        public string PurchaseType => Purchase.GetType().Name;
    }

    [EventName("product_purchase_fulfillment_failed")]
    public class ProductPurchaseFulfillmentFailedEvent : PaymentFlowFailEvent
    {
        public Purchase Purchase { get; internal set; }
        /// <summary>
        /// Computed from the runtime type, so the fulfillment failure report also requires a
        /// non-null purchase.
        /// </summary>
        public string PurchaseType => Purchase.GetType().Name;
    }
}
