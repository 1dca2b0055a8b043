/*
 * Event data for a pending navigation: a fixed URL plus a settable Handled flag.
 */
using System;

namespace Browser.Ng.Dialogs
{
  public class NavigatingEventArgs : EventArgs
  {
    public readonly string Url;

    public NavigatingEventArgs(string url)
    {
      Url = url;
    }
    
    public bool Handled { get; set; }
  }
}
