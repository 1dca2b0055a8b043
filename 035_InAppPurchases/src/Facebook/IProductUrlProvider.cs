/*
 * Maps a product name to a product URL string.
 */
namespace InAppPurchases.Facebook
{
    public interface IProductUrlProvider
    {
        string GetProductUrl(string productName);
    }
}
