/*
 * One product price; every amount arrives as a string and is copied unchanged into ProductPrice.
 */
using System;

namespace Telrania.Purchases.AppleDtc.Dto
{
    [Serializable]
    internal class ProductPriceDto
    {
        public string totalPrice;
        public string price;
        public string tax;
        public string taxRate;
        public string currencyCode;
        public string currency;
    }
}
