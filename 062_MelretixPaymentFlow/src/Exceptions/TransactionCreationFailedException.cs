/*
 * Payment flow exception whose only constructor takes both a message and an inner exception.
 */
using System;

namespace Melretix.PaymentFlow.Exceptions
{
	public class TransactionCreationFailedException : PaymentFlowException
	{
		public TransactionCreationFailedException(string message, Exception ex)
			: base(message, ex)
		{
		}
	}
}
