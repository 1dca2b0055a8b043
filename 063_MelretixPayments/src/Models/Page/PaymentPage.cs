using JetBrains.Annotations;

#nullable enable

namespace Melretix.Payments.Models.Page
{
    /// <summary>
    /// Payment Page DTO.
    /// </summary>
    [PublicAPI]
    public class PaymentPage
    {
        ///<summary>
        ///Page identifier (StoreActivity ID)
        ///</summary>
        public int pageId;

        ///<summary>
        ///Type Id of a page
        ///</summary>
        public int pageTypeId;

        ///<summary>
        ///Any additional information for your application
        ///</summary>
        public object? additionalData;

        /// <summary>
        /// Products offered on this page; declared non-null but filled only by deserialization.
        /// </summary>
        public Option[] options = null!;
    }
}
