/*
 * JSON body for the product details request: package, requested product ids as skus, the user id
 * from the auth token, and a locale that GetProductDetails defaults to "en".
 */
using System;
using System.Collections.Generic;

namespace Telrania.Purchases.AppleDtc.Dto
{
    [Serializable]
    internal class GetProductDetailsRequestDto
    {
        public string packageName;
        public List<string> skus;
        public string appUid;
        public string locale;

        public GetProductDetailsRequestDto(string packageName, List<string> skus, string appUid, string locale)
        {
            this.packageName = packageName;
            this.skus = skus;
            this.appUid = appUid;
            this.locale = locale;
        }
    }
}
