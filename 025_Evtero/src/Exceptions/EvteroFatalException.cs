/*
 * Exception derived from EvteroException, built from a message and optionally the exception that
 * caused it.
 */
using System;


namespace Evtero.Exceptions
{
  public class EvteroFatalException : EvteroException
  {
    public EvteroFatalException(string message) : base(message)
    {
    }
    public EvteroFatalException(string message, Exception innerException) : base (message, innerException)
    {
    }
  }
}
