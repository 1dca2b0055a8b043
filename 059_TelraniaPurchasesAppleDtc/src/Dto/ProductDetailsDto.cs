/*
 * One product in the details response; GetProductDetails copies each field into ProductDetails and
 * turns a null prices list into an empty one.
 */
using System;
using System.Collections.Generic;

namespace Telrania.Purchases.AppleDtc.Dto
{
    [Serializable]
    internal class ProductDetailsDto
    {
        public string productId;
        public string title;
        public string description;
        public string type;
        public string billingCycle;
        public string trialPeriod;
        public List<ProductPriceDto> prices;
    }
}
