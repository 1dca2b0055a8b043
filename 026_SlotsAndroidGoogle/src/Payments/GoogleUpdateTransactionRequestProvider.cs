/*
 * Builds a Google update-transaction request by copying the signedData and signature entries from
 * the store-specific parameters. The dictionary indexer throws KeyNotFoundException if either key
 * is missing.
 */
using Slots.Common.API.Model.Payments;
using Slots.Common.PaymentsV2;
using System.Collections.Generic;

namespace Slots.Android.Google.Payments
{
	public class GoogleUpdateTransactionRequestProvider : IUpdateTransactionRequestProvider
	{
		public UpdateTransactionRequest GetUpdateTransactionRequest(IDictionary<string, string> storeSpecificParams)
		{
			return new GoogleUpdateTransactionRequest
			{
				signedData	= storeSpecificParams["signedData"],
				signature	= storeSpecificParams["signature"]
			};
		}
	}
}
