// Stand-in for Android.Views: a view tree without a screen. Views keep their ids, children, layout
// parameters and size; layout passes run the global-layout listeners, as on a device. A view is
// attached to the window when it becomes an activity's content, and detached when it leaves it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Register("android/view/View", DoNotGenerateAcw = true)]
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ViewStates Visibility { get; set; }
        public event EventHandler Click;

        /// <summary>Presses the view as a tap does; true if it has a click handler.</summary>
        public bool PerformClick()
        {
            var click = Click;
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        public Context Context { get; }
        /// <summary>
        /// The id starts at 0 here, where Android starts it at -1 (View.NO_ID). FindViewById(0)
        /// therefore finds the first view whose id was never set.
        /// </summary>
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Color BackgroundColor { get; private set; }
        public ViewTreeObserver ViewTreeObserver => RootView.observer ??= new ViewTreeObserver();
        ViewTreeObserver observer;

        public View RootView
        {
            get {
                View view = this;
                while (view.Parent != null)
                    view = view.Parent;
                return view;
            }
        }

        public virtual void SetBackgroundColor(Color color) => BackgroundColor = color;

        public T FindViewById<T>(int id) where T : View => FindView(id) as T;

        internal virtual View FindView(int id) => Id == id ? this : null;

        /// <summary>The visible part of the window: the whole root view, as no keyboard covers it.</summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            var root = RootView;
            outRect.Set(0, 0, root.Width, root.Height);
        }

        /// <summary>
        /// Android only schedules a later layout pass and runs the global-layout listeners after
        /// it. This stub runs the root's listeners at once, during the call.
        /// </summary>
        public void RequestLayout() => RootView.observer?.DispatchGlobalLayout();

        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool IsFocused { get; private set; }
        public bool IsAttachedToWindow { get; private set; }
        /// <summary>The token of the window the view is attached to (its root's), or null while detached.</summary>
        public Android.OS.IBinder WindowToken => IsAttachedToWindow ? RootView.windowToken ??= new Android.OS.Binder() : null;
        Android.OS.IBinder windowToken;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public SystemUiFlags SystemUiVisibility { get; set; }
        public virtual IWindowInsetsController WindowInsetsController => (RootView as Window.DecorViewGroup)?.Window.InsetsController;

        /// <summary>Takes the focus if the view can hold it; the focused view gets the key events.</summary>
        public bool RequestFocus()
        {
            if (!Focusable)
                return false;
            // Focus is never taken from another view here. Android keeps one focused view per
            // window and also checks visibility and touch mode.
            IsFocused = true;
            return true;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        /// <summary>
        /// The raw measure specs are stored as the size. Android's default decodes each spec's mode
        /// and size first.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(widthMeasureSpec, heightMeasureSpec);

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public void Layout(int l, int t, int r, int b)
        {
            Width = r - l;
            Height = b - t;
            // Android's Layout sets the frame and calls OnLayout without requesting a layout. This
            // stub fires the global-layout listeners on every call.
            RequestLayout();
        }

        protected virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        internal void DispatchConfigurationChanged(Android.Content.Res.Configuration newConfig) => OnConfigurationChanged(newConfig);

        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        /// <summary>Hands a key event to the view as the window does: first before the input method, then down or up.</summary>
        public bool DispatchKeyEvent(KeyEvent e)
        {
            // Android calls OnKeyPreIme through a separate pre-input-method dispatch, not from
            // DispatchKeyEvent. Android's DispatchKeyEvent also offers the event to a key listener
            // first.
            if (OnKeyPreIme(e.KeyCode, e))
                return true;
            return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
        }

        public virtual Android.Views.InputMethods.IInputConnection OnCreateInputConnection(Android.Views.InputMethods.EditorInfo outAttrs) => null;

        IOnApplyWindowInsetsListener insetsListener;
        IOnSystemUiVisibilityChangeListener visibilityListener;

        public void SetOnApplyWindowInsetsListener(IOnApplyWindowInsetsListener listener) => insetsListener = listener;
        public void SetOnSystemUiVisibilityChangeListener(IOnSystemUiVisibilityChangeListener listener) => visibilityListener = listener;

        public virtual WindowInsets OnApplyWindowInsets(WindowInsets insets) => insets;

        /// <summary>Hands the window insets to the listener if one is set, else to OnApplyWindowInsets.</summary>
        public WindowInsets DispatchApplyWindowInsets(WindowInsets insets)
            => insetsListener != null ? insetsListener.OnApplyWindowInsets(this, insets) : OnApplyWindowInsets(insets);

        internal void DispatchSystemUiVisibilityChanged(StatusBarVisibility visibility) => visibilityListener?.OnSystemUiVisibilityChange(visibility);

        /// <summary>Hands the window's insets to this view and, in a group, to each child.</summary>
        internal virtual void DispatchInsetsToTree(WindowInsets insets) => DispatchApplyWindowInsets(insets);

        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }

        internal virtual void DispatchAttachedToWindow()
        {
            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            IsAttachedToWindow = false;
            OnDetachedFromWindow();
        }

        [Register("android/view/View$OnApplyWindowInsetsListener", DoNotGenerateAcw = true)]
        public interface IOnApplyWindowInsetsListener : IJavaObject
        {
            WindowInsets OnApplyWindowInsets(View v, WindowInsets insets);
        }

        [Register("android/view/View$OnSystemUiVisibilityChangeListener", DoNotGenerateAcw = true)]
        public interface IOnSystemUiVisibilityChangeListener : IJavaObject
        {
            void OnSystemUiVisibilityChange([GeneratedEnum] StatusBarVisibility visibility);
        }
    }

    [Register("android/view/ViewGroup", DoNotGenerateAcw = true)]
    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            // A child that already has a parent is taken without a check. Android throws for such
            // a child.
            child.Parent = this;
            children.Add(child);
            if (IsAttachedToWindow)
                child.DispatchAttachedToWindow();
            RequestLayout();
        }

        /// <summary>
        /// Android's default layout parameters wrap the content; this stub matches the parent in
        /// both directions.
        /// </summary>
        public void AddView(View child) => AddView(child, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));

        public void RemoveView(View view)
        {
            if (!children.Remove(view))
                return;
            view.Parent = null;
            if (view.IsAttachedToWindow)
                view.DispatchDetachedFromWindow();
            RequestLayout();
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in children.ToArray())
                child.DispatchAttachedToWindow();
        }

        internal override void DispatchInsetsToTree(WindowInsets insets)
        {
            base.DispatchInsetsToTree(insets);
            foreach (var child in children.ToArray())
                child.DispatchInsetsToTree(insets);
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in children.ToArray())
                child.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }

        internal override View FindView(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children) {
                var found = child.FindView(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
        }
    }

    [Register("android/view/ViewTreeObserver", DoNotGenerateAcw = true)]
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();

        public event EventHandler GlobalLayout;

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => listeners.Add(listener);
        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => listeners.Remove(listener);

        internal void DispatchGlobalLayout()
        {
            GlobalLayout?.Invoke(this, EventArgs.Empty);
            foreach (var listener in listeners.ToArray())
                listener.OnGlobalLayout();
        }

        [Register("android/view/ViewTreeObserver$OnGlobalLayoutListener", DoNotGenerateAcw = true)]
        public interface IOnGlobalLayoutListener : IJavaObject
        {
            void OnGlobalLayout();
        }
    }
}
