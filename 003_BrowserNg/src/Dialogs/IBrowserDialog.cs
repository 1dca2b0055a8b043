/*
 * Contract for a window that hosts an IBrowserControl, with size limits, settable bounds, dim
 * level and activation color, Closing and Closed events, and calls to show, close and toggle the
 * close button.
 */
using System;
using Browser.Ng.Models;

namespace Browser.Ng.Dialogs
{
  public interface IBrowserDialog
  {
    IBrowserControl Control { get; }

    Size MaxSizeWithoutSystemPanels { get; }

    Size MaxSize { get; }

    Rectangle Bounds { get; set; }

    float Dim { get; set; }

    string ActivationBackgroundColor { get; set; }

    event Action<ClosingEventArgs> Closing;
    event Action                   Closed;

    void Show();

    void SetDelayMode();

    void Close();

    void ShowCloseButton();
    void HideCloseButton();
  }
}
