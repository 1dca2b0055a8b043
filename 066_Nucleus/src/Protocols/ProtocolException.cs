/*
 * A CommunicationException subtype carrying a message and, optionally, the exception that caused
 * it.
 */
namespace Nucleus.Protocols {

  public class ProtocolException : CommunicationException {

    public ProtocolException(string message) : base(message) {
    }

    public ProtocolException(string message, System.Exception innerException) : base(message, innerException) {
    }
  }

}
