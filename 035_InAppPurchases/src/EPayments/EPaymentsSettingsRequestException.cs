/*
 * Exception for a failed payment settings request that keeps the numeric response code and a name
 * for it.
 */
namespace InAppPurchases.EPayments
{
    public class EPaymentsSettingsRequestException : PaymentSettingsException
    {
        public int ResponseCode { get; }
        public string ResponseCodeName { get; }
        
        public EPaymentsSettingsRequestException(int responseCode, string responseCodeName = null)
            : base(string.Format("Payment settings request failed with error : [{0}] , response code : [{1}]", responseCodeName, responseCode), null)
        {
            ResponseCode = responseCode;
            // With no name, the message shows an empty name, but the property falls back to the
            // code as text, so 404 gives "404".
            ResponseCodeName = responseCodeName ?? responseCode.ToString();
        }
    }
}
