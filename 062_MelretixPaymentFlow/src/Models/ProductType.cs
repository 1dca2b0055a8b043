namespace Melretix.PaymentFlow.Models
{
    /// <summary>
    /// Supported product types.
    /// </summary>
    /// <remarks>For metronome</remarks>
    public enum ProductType
    {
        /// <summary>
        /// Starts at 1, so the default value 0 is not a valid product type.
        /// </summary>
        Consumable = 1,
        Subscription
    }
}
