#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// Applied mutltipliers in sumer to payment page's item product
    /// </summary>
    public class MultiplierResponse
    {
        ///<summary>
        ///List of applied multiplier's information to payment page's item product
        ///</summary>
        public MultiplierInfoResponse[] multiplierResponse = null!;
    }
}
