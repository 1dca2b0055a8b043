/*
 * Converts server response bodies into the public EPayments models. Transactions arrive as JSON
 * strings that are deserialized one by one while their raw text is kept, and missing lists become
 * empty lists rather than null.
 */
using System.Collections.Generic;
using System.Linq;
using Telrania.Purchases.EPayments.Models;
using Telrania.Serialization;

namespace Telrania.Purchases.AppleDtc.Dto
{
    internal static class DtoExtensions
    {
        /// <summary>
        /// Each string in purchasesData is JSON for one PurchaseData; a malformed entry throws out
        /// of this method, and GetApprovedUnacknowledgedTransactions turns that into an SDK_ERROR
        /// response.
        /// </summary>
        public static TransactionsResponse ToModel(this TransactionResponseDto dto, IDtoFormatter dtoFormatter)
        {
            var purchaseDataModels = new List<PurchaseData>();
            if (dto.purchasesData?.Count > 0)
            {
                foreach(var purchaseData in dto.purchasesData)
                {
                    var model = dtoFormatter.Deserialize<PurchaseData>(purchaseData);
                    // The raw string is kept beside the parsed fields.
                    model.OriginalJson = purchaseData;
                    purchaseDataModels.Add(model);
                }
            }

            return new TransactionsResponse
            {
                ResponseCode = (ResponseCode)dto.responseCode,
                ProductIds = dto.skus?.ToList() ?? new List<string>(),
                PurchasesData = purchaseDataModels,
                PurchasesDataSignatures = dto.purchasesDataSignatures?.ToList() ?? new List<string>()
            };
        }

        public static CommonResponse ToModel(this CommonResponseDto dto)
        {
            return new CommonResponse
            {
                ResponseCode = (ResponseCode)dto.responseCode
            };
        }
    }
}
