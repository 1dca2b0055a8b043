/*
 * Abstract base for the payment flow's exceptions, so callers can catch all of them as one type.
 */
using System;

namespace Melretix.PaymentFlow.Exceptions
{
	public abstract class PaymentFlowException : Exception
	{
		protected PaymentFlowException(string message)
			: base(message)
		{
		}

		protected PaymentFlowException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
