/*
 * Immutable record of a failed navigation: its URL, a numeric error code and a description, fixed
 * at construction.
 */
namespace Browser.Ng.Dialogs
{
  public class NavigationFailedArgs
  {
    public NavigationFailedArgs(string url, int errorCode, string description)
    {
      Url = url;
      ErrorCode = errorCode;
      Description = description;
    }

    public string Url { get; }

    public int ErrorCode { get; }

    public string Description { get; }
  }
}
