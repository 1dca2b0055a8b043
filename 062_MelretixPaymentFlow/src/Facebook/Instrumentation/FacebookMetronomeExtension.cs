/*
 * Instrumentation for Facebook purchase requests: one extension method writes a debug log line and
 * publishes a FacebookPurchaseRequestedEvent carrying the request parameters, transaction ticket
 * and product info.
 */
namespace Melretix.PaymentFlow.Facebook.Instrumentation
{
    using InAppPurchases.Facebook;
    using Melretix.Metronome.Abstractions;
    using Melretix.Metronome.Abstractions.Attributes;
    using Melretix.PaymentFlow.Instrumentation;
    using Melretix.PaymentFlow.Models;
    using XLog;

    internal static class FacebookMetronomeExtension
    {
        /// <summary>
        /// A single static logger, shared by every call.
        /// </summary>
        private static readonly Logger Log = LogManager.Default.GetLogger("PaymentFlowService");

        public static void FacebookPurchaseRequested(this IMetronome metronome, PaymentRequestInfo info, PurchaseRequestParameters requestParameters)
        {
            Log.Debug($"Facebook RequestPurchase() called - {info.ToLog()}, ProductUrl : {requestParameters.ProductUrl}, RequestId : {requestParameters.RequestId}, Sku : {requestParameters.SkuType}");

            var @event = new FacebookPurchaseRequestedEvent {RequestParameters = requestParameters, TransactionTicket = info.TransactionTicket};
            @event.SetProductInfo(info.ProductInfo);
            metronome.Publish(@event);
        }

        private static string ToLog(this PaymentRequestInfo info)
        {
            // Builds the log fragment. Ticket 42, product gems and page attribute 7 give '
            // TransactionTicket : 42  ProductName : gems PageAttributeId : 7', with a double space
            // because the product part also starts with a space.
            return $" TransactionTicket : {info.TransactionTicket} {info.ProductInfo.ToLog()}";
        }

        private static string ToLog(this ProductInfo info)
        {
            return $" ProductName : {info.MobileProductName} PageAttributeId : {info.PageAttributeId}";
        }
    }

    [EventName("facebook_purchase_requested")]
    public class FacebookPurchaseRequestedEvent : PaymentFlowEvent
    {
        /// <summary>
        /// Internal setters mean only this assembly fills in the event.
        /// </summary>
        public PurchaseRequestParameters RequestParameters { get; internal set; }

        public long TransactionTicket { get; internal set; }
    }
}
