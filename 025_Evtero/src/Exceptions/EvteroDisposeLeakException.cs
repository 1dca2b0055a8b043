/*
 * Exception derived from EvteroException that takes only a message.
 */
namespace Evtero.Exceptions
{
  public class EvteroDisposeLeakException : EvteroException
  {
    public EvteroDisposeLeakException(string message) : base(message)
    {
      
    }
  }
}
