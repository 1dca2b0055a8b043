/*
 * Wraps a NavigationFailedArgs in an exception whose message names the URL and the failure
 * description; Url and Description read straight through to the stored args.
 */
using System;
using Browser.Ng.Dialogs;

namespace Browser.Ng.Exceptions
{
  public class BrowserNavigationException : BrowserException
  {
    public BrowserNavigationException(NavigationFailedArgs navigationArgs) :
      base(ValidateAndFormatMessage(navigationArgs))
    {
      NavigationFailedArgs = navigationArgs;
    }

    public NavigationFailedArgs NavigationFailedArgs { get; }

    public string Url => NavigationFailedArgs.Url;

    public string Description => NavigationFailedArgs.Description;

    private static string ValidateAndFormatMessage(NavigationFailedArgs navigationArgs)
    {
      // This runs before the base constructor, so a null argument fails with ArgumentNullException
      // rather than a NullReferenceException while the message is built.
      var args = navigationArgs ?? throw new ArgumentNullException(nameof(navigationArgs));

      return "Navigation to the URL: " + args.Url + " failed with the reason: " + args.Description;
    }
  }
}
