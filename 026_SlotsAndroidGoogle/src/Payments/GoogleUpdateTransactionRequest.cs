/*
 * Update-transaction request that carries the Google purchase payload and its signature.
 */
using Slots.Common.API.Model.Payments;

namespace Slots.Android.Google.Payments
{
	public class GoogleUpdateTransactionRequest : UpdateTransactionRequest
	{
		public string signedData;
		public string signature;
	}
}
