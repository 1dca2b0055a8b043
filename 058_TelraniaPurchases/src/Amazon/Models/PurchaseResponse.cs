/*
 * Carries the outcome of one purchase request, with its request id, status string, user data and
 * receipt, and offers a one-line ToString for logs.
 */
namespace Telrania.Purchases.Amazon.Models
{
    public class PurchaseResponse
    {
        public string RequestId { get; set; }
        public string RequestStatus { get; set; }
        public UserData UserData { get; set; }
        public Receipt Receipt { get; set; }

        public override string ToString()
        {
            return $"RequestId: {RequestId}, RequestStatus: {RequestStatus}," +
                $" UserData: {UserData}," +
                $" Receipt: {Receipt}";
        }
    }
}
