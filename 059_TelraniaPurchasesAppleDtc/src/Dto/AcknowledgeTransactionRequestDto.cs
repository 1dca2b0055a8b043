/*
 * JSON body for acknowledging a purchase: package name and purchase token.
 */
using System;

namespace Telrania.Purchases.AppleDtc.Dto
{
    [Serializable]
    internal class AcknowledgeTransactionRequestDto
    {
        public string packageName;
        public string purchaseToken;
    }
}
