/*
 * Event data for a dialog that is closing, with a settable Handled flag.
 */
using System;

namespace Browser.Ng.Dialogs
{
  public class ClosingEventArgs : EventArgs
  {
    public bool Handled { get; set; }
  }
}
