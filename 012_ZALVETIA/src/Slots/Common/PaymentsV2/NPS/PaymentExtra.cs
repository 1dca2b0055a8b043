namespace Slots.Common.PaymentsV2.NPS
{
    /// <summary>
    /// What the program keeps with a store payment: the server transaction it pays for.
    /// </summary>
    public class PaymentExtra
    {
        public string TransactionId { get; set; }
    }
}
