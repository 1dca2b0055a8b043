namespace Slots.Common.PaymentsV2
{
    /// <summary>
    /// How a purchase ended.
    /// </summary>
    public enum PaymentStatusV2
    {
        Completed,
        Pending,
        Failed,
        Canceled
    }

    /// <summary>
    /// Why a purchase failed; Exception: the flow threw, and the player is offered customer support.
    /// </summary>
    public enum PaymentError
    {
        None,
        Exception
    }

    /// <summary>
    /// The outcome of a purchase.
    /// </summary>
    public class PaymentInfo
    {
        public PaymentInfo(PaymentStatusV2 status, PaymentError error = PaymentError.None)
        {
            Status = status;
            Error = error;
        }

        public PaymentStatusV2 Status { get; }

        public PaymentError Error { get; }
    }
}
