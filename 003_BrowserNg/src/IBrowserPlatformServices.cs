/*
 * Platform hooks: a URL length limit, a factory for browser dialogs, and per-host cookie clearing.
 */
using System;
using System.Threading.Tasks;
using Browser.Ng.Dialogs;

namespace Browser.Ng
{
  public interface IBrowserPlatformServices
  {
    int BrowserUrlLengthLimit { get; }

    IBrowserDialog CreateBrowserDialog(string dialogUrl, TimeSpan httpTimeout, DialogMessages messages);

    Task ClearCookies(string hostName);
  }
}
