/*
 * JSON body requesting approved, unacknowledged transactions of one product type for the signed-in
 * user.
 */
using System;

namespace Telrania.Purchases.AppleDtc.Dto
{
    [Serializable]
    internal class ApprovedTransactionsRequestDto
    {
        public string packageName;
        public string appUid;
        public string userToken;
        public string type;
    }
}
