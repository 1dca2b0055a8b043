/*
 * Purchase details copied into first_time_deposit, with Price sent under the value key.
 */
namespace CampaignMetrics.Models
{
    public class FirstTimeDeposit
    {
        public string ProductId { get; set; }
        public double Price { get; set; }
        public string Currency { get; set; }
        public int Quantity { get; set; }
        public string Subscription { get; set; }
    }
}
