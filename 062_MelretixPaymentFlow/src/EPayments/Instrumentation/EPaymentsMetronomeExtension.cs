/*
 * Declares the metronome events for a Pras auth token refresh that succeeds or fails, published
 * under their EventName strings; the failure event carries the exception.
 */
namespace Melretix.PaymentFlow.EPayments.Instrumentation
{
    using Melretix.Metronome.Abstractions.Attributes;
    using Melretix.PaymentFlow.Instrumentation;
    using XLog;

    [EventName("epayments_pras_auth_token_updated")]
    public class EPaymentsPrasAuthTokenUpdatedEvent : PaymentFlowEvent
    {
    }

    [EventName("epayments_pras_auth_token_update_failed")]
    public class EPaymentsPrasAuthTokenUpdateFailedEvent : PaymentFlowFailEvent
    {
    }
}
