/*
 * Contract for an embedded browser view that exposes its current URL, raises navigation events,
 * and can reload, navigate or clear cookies per host.
 */
using System;
using System.Threading.Tasks;

namespace Browser.Ng.Dialogs
{
  public interface IBrowserControl
  {
    string Url { get; }

    event Action<NavigatingEventArgs> UrlNavigating;
    event Action<string>              UrlNavigated;

    event Action<NavigationFailedArgs> UrlNavigationFailed;

    void Reload();
    void NavigateTo(string url);

    Task ClearCookies(string hostName);
  }
}
