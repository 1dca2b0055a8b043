/*
 * Keeps a dialog-sized browser layout in view above the soft keyboard. The constructor subscribes
 * to the layout's global-layout event, and on each layout pass the handler compares the window's
 * visible height with the last value seen. On a change it either lifts and shrinks the layout when
 * most of the screen is still visible but a large part is covered, or puts back the dialog's own
 * top and height. AssistActivity discards the instance; it acts only through the handler it
 * subscribes.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Browser.Ng.Dialogs;
using XLog;

namespace Browser.Ng.Android
{
    internal class AndroidBug5497Api30Workaround
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AndroidBug5497Api30Workaround));

        private readonly View _childOfContent;
        /// <summary>
        /// Starts at 0, so the first layout pass counts as a change unless the visible height is
        /// also 0.
        /// </summary>
        private int _usableHeightPrevious;
        private readonly FrameLayout.LayoutParams _frameLayoutParams;
        private readonly IBrowserDialog _browserDialog;

        public static void AssistActivity(WebBrowserActivity activity, IBrowserDialog browserDialog)
        {
            Log.Info("Assisting activity");
            new AndroidBug5497Api30Workaround(activity, browserDialog);
        }

        private AndroidBug5497Api30Workaround(WebBrowserActivity activity, IBrowserDialog browserDialog)
        {
            _browserDialog = browserDialog;
            _childOfContent = activity.FindViewById<ViewGroup>(Resource.Id.browserLayout);
            // If the layout is missing, has no observer or is not laid out in a FrameLayout, no
            // handler is subscribed and the helper does nothing, leaving _frameLayoutParams null.
            if (_childOfContent == null || _childOfContent.ViewTreeObserver == null || !(_childOfContent.LayoutParameters is FrameLayout.LayoutParams))
            {
                return;
            }
            _childOfContent.ViewTreeObserver.GlobalLayout +=
                (_, _) => PossiblyResizeChildOfContent()
            ;
            _frameLayoutParams = (FrameLayout.LayoutParams) _childOfContent.LayoutParameters;
        }

        private void PossiblyResizeChildOfContent()
        {
            int usableHeightNow = ComputeUsableHeight();
            if (usableHeightNow != _usableHeightPrevious)
            {
                int rootViewHeight = _childOfContent.RootView.Height;
                int heightDifference = rootViewHeight - usableHeightNow;
                var dialogBounds = _browserDialog.Bounds;
                // More than a quarter of the root hidden is taken as the keyboard: root 2000 with
                // 1200 visible gives a difference of 800, above 500.
                if (heightDifference > (rootViewHeight / 4))
                {
                    // keyboard probably just became visible
                    int elevatedTop = (int)Math.Max(dialogBounds.Top - heightDifference / 2, 0);
                    // The top rises by half the covered height, clamped at 0, and the height
                    // shrinks to the visible area: dialog top 600 with difference 800 gives
                    // max(600 - 400, 0) = 200 and height 1200.
                    _frameLayoutParams.TopMargin = elevatedTop;
                    _frameLayoutParams.Height = rootViewHeight - heightDifference;
                }
                else
                {
                    // keyboard probably just became hidden
                    _frameLayoutParams.TopMargin = (int)dialogBounds.Top;
                    // Restores the dialog's own position and size from Bounds, truncated by the
                    // int casts.
                    _frameLayoutParams.Height = (int)dialogBounds.Height;
                }

                // The new layout pass this triggers sees the same visible height, so the guard
                // above stops it from resizing again.
                _childOfContent.RequestLayout();
                _usableHeightPrevious = usableHeightNow;
            }
        }

        private int ComputeUsableHeight()
        {
            var r = new Rect();
            _childOfContent.GetWindowVisibleDisplayFrame(r);
            // The visible display frame leaves out the part of the window covered by the keyboard,
            // so its height shrinks while the keyboard is open.
            return r.Bottom - r.Top;
        }
    }
}
