#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// Product item information DTO that applied benefits
    /// </summary>
    public class SkuMetadata
    {
        ///<summary>
        ///ntilise Initial information about sku
        ///</summary>
        public BundleItem? initialSkuState;

        ///<summary>
        ///List of applied benefits
        ///</summary>
        public AppliedBenefit[]? appliedBenefits;
    }
}
