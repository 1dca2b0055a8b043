#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// Payment Page's product item DTO in response batch.
    /// </summary>
    public class BundleItem
    {
        ///<summary>
        ///Sku id
        ///</summary>
        public int skuId;

        ///<summary>
        ///Product information from server in string interpretation
        ///</summary>
        public object? data;

        ///<summary>
        ///Product amount cost
        ///</summary>
        public double? baseAmount;

        ///<summary>
        ///Applied multipliers
        ///</summary>
        public MultiplierResponse? multiplierResponse;
    }
}
