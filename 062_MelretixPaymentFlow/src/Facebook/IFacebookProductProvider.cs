namespace Melretix.PaymentFlow.Facebook
{
    using InAppPurchases.Facebook;

    /// <summary>
    /// What the Facebook flow asks about a product: its SKU type, and the product url that an
    /// in-app purchase request names.
    /// </summary>
    public interface IFacebookProductProvider : IFacebookSkuTypeProvider, IProductUrlProvider
    {
    }
}
