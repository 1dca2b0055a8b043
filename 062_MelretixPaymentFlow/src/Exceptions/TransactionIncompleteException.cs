/*
 * Payment flow exception for an incomplete transaction, where the inner exception is optional and
 * defaults to null.
 */
using System;

namespace Melretix.PaymentFlow.Exceptions
{
	public class TransactionIncompleteException : PaymentFlowException
	{
		public TransactionIncompleteException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
