/*
 * Holds dialog text; its only member is a settable retry message.
 */
namespace Browser.Ng.Dialogs
{
  public class DialogMessages
  {
    public string RetryMessage { get; set; }
  }
}
