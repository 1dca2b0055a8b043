/*
 * Wraps a received message of any type with a settable Handled flag.
 */
namespace Nucleus.Protocols {
  public class MessageReceivedArgs<TMessage> {
    public readonly TMessage Message;
    public bool Handled;

    public MessageReceivedArgs(TMessage message) {
      this.Message = message;
    }
  }

}
