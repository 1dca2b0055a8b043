#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// Determine coupon that given by some condition,
    /// could be used for nothing in case before expiration
    /// </summary>
    public class ActivatedStoreCoupon
    {
        ///<summary>
        ///Can be used as calculated Id for 1day coupon e.g.
        ///</summary>
        public string? couponActivationId;
    }
}
