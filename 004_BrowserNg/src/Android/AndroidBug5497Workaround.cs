/*
 * Resizes the first child of the browser layout so it ends where the soft keyboard begins. The
 * constructor subscribes to that child's global-layout event; each pass measures the window's
 * visible height and, only when it differs from the last pass, sets the child's height to the
 * visible area or back to the full root height. AssistActivity keeps no reference to the instance
 * it creates.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using XLog;

namespace Browser.Ng.Android
{
    /// <summary>
    /// Resolves problem with Soft Keyboard, which doesn't raise window content to input (expects window resize)
    /// https://issuetracker.google.com/issues/36911528
    /// https://stackoverflow.com/a/19494006
    /// </summary>
    internal class AndroidBug5497Workaround
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AndroidBug5497Workaround));

        private readonly View _childOfContent;
        /// <summary>
        /// Starts at 0, so the first layout pass with a nonzero visible height always applies a
        /// height.
        /// </summary>
        private int _usableHeightPrevious;
        private readonly ViewGroup.LayoutParams _frameLayoutParams;

        public static void AssistActivity(Activity activity)
        {
            Log.Info("Assisting activity");
            new AndroidBug5497Workaround(activity);
        }

        private AndroidBug5497Workaround(Activity activity)
        {
            var content = activity.FindViewById<ViewGroup>(Resource.Id.browserLayout);
            // There are no null checks: browserLayout must exist and have at least one child, or
            // this line throws.
            _childOfContent = content.GetChildAt(0);
            _childOfContent.ViewTreeObserver.GlobalLayout +=
                (_, _) => PossiblyResizeChildOfContent();
            // Height changes below are made on these params and take effect through RequestLayout.
            _frameLayoutParams = _childOfContent.LayoutParameters;
        }

        private void PossiblyResizeChildOfContent()
        {
            int usableHeightNow = ComputeUsableHeight();
            if (usableHeightNow != _usableHeightPrevious)
            {
                int rootViewHeight = _childOfContent.RootView.Height;
                int heightDifference = rootViewHeight - usableHeightNow;
                // A difference above a quarter of the root means the keyboard is shown: root 1800
                // with 1000 visible gives 800, above 450, so the height becomes 1000.
                if (heightDifference > (rootViewHeight / 4))
                {
                    // keyboard probably just became visible
                    _frameLayoutParams.Height = rootViewHeight - heightDifference;
                }
                else
                {
                    // keyboard probably just became hidden
                    _frameLayoutParams.Height = rootViewHeight;
                }

                // The layout pass this requests finds the visible height unchanged, so it does not
                // resize again.
                _childOfContent.RequestLayout();
                _usableHeightPrevious = usableHeightNow;
            }
        }

        private int ComputeUsableHeight()
        {
            var r = new Rect();
            _childOfContent.GetWindowVisibleDisplayFrame(r);
            return r.Bottom - r.Top;
        }
    }
}
