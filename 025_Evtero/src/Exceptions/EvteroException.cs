/*
 * Base exception of this library, built from a message and optionally an inner exception.
 */
using System;


namespace Evtero.Exceptions
{
  public class EvteroException : Exception
  {
    public EvteroException(string message) : base(message)
    {
    }
    public EvteroException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
