#nullable enable

namespace Melretix.Payments.Models.Page
{
    /// <summary>
    /// Describes product or group information
    /// </summary>
    public class Option
    {
        ///<summary>
        ///ID of product
        ///</summary>
        public int optionId;

        ///<summary>
        ///Cost of current activity
        ///</summary>
        public double cost;

        ///<summary>
        ///Cost of current activity without discount
        ///</summary>
        public double? oldCost;

        ///<summary>
        ///Currency id(1, 2, 3, 4, ...)
        ///</summary>
        public int currencyId;

        ///<summary>
        ///Name of the product that in store
        ///</summary>
        public string? mobileProductName;

        ///<summary>
        ///Product id that in store
        ///</summary>
        public int? mobileProductId;

        ///<summary>
        ///Page Attribute: associated attribute
        ///</summary>
        public long pageAttributeId;

        ///<summary>
        ///Payment Type: associated payment method
        ///</summary>
        public int paymentTypeId;

        /// <summary>
        /// Products inside this option; declared non-null but filled only by deserialization.
        /// </summary>
        public Bundle[] bundle = null!;

        ///<summary>
        ///Additional info about option
        ///</summary>
        public object? additionalData;
    }
}
