/*
 * Holds the result of a product data request: the status, the SKUs reported unavailable, and
 * products keyed by string. ToString prints a null collection as "null" and prints products
 * through their own ToString.
 */
using System.Collections.Generic;
using System.Linq;
namespace Telrania.Purchases.Amazon.Models
{
    public class ProductDataResponse
    {
        public string RequestId { get; set; }
        public string RequestStatus { get; set; }
        public string[] UnavailableSkus { get; set; }
        public Dictionary<string, Product> Products { get; set; }

        public override string ToString()
        {
            return $"[RequestId: {RequestId}, RequestStatus: {RequestStatus}, " +
                   $"UnavailableSkus: {(UnavailableSkus != null ? $"[{string.Join(", ", UnavailableSkus)}]" : "null")} " +
                   $"Products: {(Products != null ? $"[{string.Join(", ", Products.Values)}]" : "null")}]";
        }
    }
}
