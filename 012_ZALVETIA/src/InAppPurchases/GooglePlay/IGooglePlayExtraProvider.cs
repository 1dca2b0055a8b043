namespace InAppPurchases.GooglePlay
{
    /// <summary>
    /// Turns a payment's extra data into the developer payload sent with its Google Play purchase.
    /// </summary>
    public interface IGooglePlayExtraProvider<in TExtra>
    {
        string GetDeveloperPayload(TExtra extra);
    }
}
