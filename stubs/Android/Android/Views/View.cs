// Stand-in for Android.Views: a view tree without a screen. Views keep their ids, children, layout
// parameters and size; layout passes run the global-layout listeners, as on a device.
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

        public Context Context { get; }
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

        public void RequestLayout() => RootView.observer?.DispatchGlobalLayout();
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
            child.Parent = this;
            children.Add(child);
            RequestLayout();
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
        public event EventHandler GlobalLayout;
        internal void DispatchGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }
}
