/*
 * Carries an error's domain, numeric code, description and failure reason as plain properties.
 */
namespace Telrania.Purchases.IosStoreKit.Models
{
    public class NsError
    {
        public string Domain { get; set; }

        public long Code { get; set; }

        public string ErrorDescription { get; set; }

        public string FailureReason { get; set; }
    }
}
