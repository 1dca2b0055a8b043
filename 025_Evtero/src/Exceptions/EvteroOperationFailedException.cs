/*
 * Exception derived from EvteroException, with a constructor for a message and one for a message
 * plus an inner exception.
 */
using System;

namespace Evtero.Exceptions
{
	public class EvteroOperationFailedException : EvteroException
	{
		public EvteroOperationFailedException(string message) : base(message) { }
		public EvteroOperationFailedException(string message, Exception innerException) : base(message, innerException) { }
	}
}
