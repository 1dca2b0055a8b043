#nullable enable

namespace Melretix.Payments.EPayments
{
    /// <summary>
    /// Token for work with PRAS services
    /// </summary>
    public class PrasToken
    {
        /// <summary>
        /// PRAS Authentication token
        /// </summary>
        public string AuthToken { get; set; } = null!;
    }
}
