/*
 * Abstraction with a single method that opens a given URL string.
 */
namespace Browser.Ng.Dialogs
{
  public interface IExternalBrowser
  {
    void OpenUri(string url);
  }
}
