/*
 * Approved transactions body: product ids, purchase JSON strings and their signatures, each list
 * possibly null.
 */
using System;
using System.Collections.Generic;

namespace Telrania.Purchases.AppleDtc.Dto
{
    [Serializable]
    internal class TransactionResponseDto : CommonResponseDto
    {
        public List<string> skus;
        public List<string> purchasesData;
        public List<string> purchasesDataSignatures;
    }
}
