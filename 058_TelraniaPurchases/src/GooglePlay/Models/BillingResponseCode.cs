namespace Telrania.Purchases.GooglePlay.Models
{
    /// <summary>
    /// Play billing response codes, with the numbers the platform reports them under.
    /// </summary>
    public enum BillingResponseCode
    {
        Ok = 0,
        UserCancelled = 1,
        ItemAlreadyOwned = 7
    }
}
