using System;

namespace Melretix.PaymentFlow.Exceptions
{
	/// <summary>
	/// The user can not make a purchase.
	/// </summary>
	public class PurchasingUnavailableException : PaymentFlowException
	{
		public PurchasingUnavailableException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Keeps the underlying cause as InnerException; the other overload leaves it null.
		/// </summary>
		public PurchasingUnavailableException(string message, Exception exception)
			: base(message, exception)
		{
		}
	}
}
