// Stand-in for Android.Views' window classes: an activity's window with its decor view, flags and
// attributes, the window manager's display (the stand-in device's screen, in its natural
// orientation), the system-UI flags and the window insets of a screen without bars or cutout.
using System;
using Android.Graphics;
using Android.Runtime;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
        Fullscreen = 1024,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    public enum LayoutInDisplayCutoutMode
    {
        Default = 0,
        ShortEdges = 1,
        Never = 2,
        Always = 3,
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        LayoutStable = 256,
        LayoutHideNavigation = 512,
        LayoutFullscreen = 1024,
        Immersive = 2048,
        ImmersiveSticky = 4096,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1,
    }

    [Register("android/view/Window", DoNotGenerateAcw = true)]
    public class Window : Java.Lang.Object
    {
        internal Window(Android.Content.Context context)
        {
            DecorView = new DecorViewGroup(context, this);
            InsetsController = new WindowInsetsController();
        }

        public View DecorView { get; }
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public bool DecorFitsSystemWindows { get; private set; } = true;
        internal WindowInsetsController InsetsController { get; }

        /// <summary>Features can be asked for only before the window has content.</summary>
        public bool RequestFeature(WindowFeatures featureId) => ((ViewGroup)DecorView).GetChildAt(0) == null;

        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
        public void SetDecorFitsSystemWindows(bool decorFitsSystemWindows) => DecorFitsSystemWindows = decorFitsSystemWindows;

        /// <summary>The window's root view; it stands attached while its activity lives.</summary>
        internal sealed class DecorViewGroup : ViewGroup
        {
            public DecorViewGroup(Android.Content.Context context, Window window) : base(context) { Window = window; }
            public Window Window { get; }
            /// <summary>Attaches the views, then hands them the insets of the stand-in screen (no bars, no cutout).</summary>
            internal void Attach()
            {
                DispatchAttachedToWindow();
                DispatchInsetsToTree(new WindowInsets(null));
            }
            internal void Detach() => DispatchDetachedFromWindow();
        }
    }

    [Register("android/view/WindowManager$LayoutParams", DoNotGenerateAcw = true)]
    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public WindowManagerFlags Flags { get; set; }
        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    [Register("android/view/WindowInsetsController", DoNotGenerateAcw = true)]
    public interface IWindowInsetsController : IJavaObject
    {
        void Hide(int types);
        void Show(int types);
    }

    /// <summary>Keeps which system bars the app hid.</summary>
    sealed class WindowInsetsController : Java.Lang.Object, IWindowInsetsController
    {
        public int HiddenTypes { get; private set; }
        public void Hide(int types) => HiddenTypes |= types;
        public void Show(int types) => HiddenTypes &= ~types;
    }

    [Register("android/view/WindowInsets", DoNotGenerateAcw = true)]
    public sealed class WindowInsets : Java.Lang.Object
    {
        /// <summary>The stand-in screen has no cutout.</summary>
        public DisplayCutout DisplayCutout { get; }

        public WindowInsets(DisplayCutout displayCutout) { DisplayCutout = displayCutout; }

        public static class Type
        {
            public static int StatusBars() => 1;
            public static int NavigationBars() => 2;
            public static int SystemBars() => StatusBars() | NavigationBars();
        }
    }

    [Register("android/view/DisplayCutout", DoNotGenerateAcw = true)]
    public sealed class DisplayCutout : Java.Lang.Object
    {
        public DisplayCutout(int safeInsetLeft, int safeInsetTop, int safeInsetRight, int safeInsetBottom)
        {
            SafeInsetLeft = safeInsetLeft;
            SafeInsetTop = safeInsetTop;
            SafeInsetRight = safeInsetRight;
            SafeInsetBottom = safeInsetBottom;
        }

        public int SafeInsetLeft { get; }
        public int SafeInsetTop { get; }
        public int SafeInsetRight { get; }
        public int SafeInsetBottom { get; }
    }

    [Register("android/view/WindowManager", DoNotGenerateAcw = true)]
    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManager Device = new WindowManager();
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>The stand-in device's screen: the display metrics' size, in its natural orientation.</summary>
    [Register("android/view/Display", DoNotGenerateAcw = true)]
    public sealed class Display : Java.Lang.Object
    {
        internal Display() { }

        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;

        public void GetRealSize(Point outSize)
        {
            var metrics = Android.Content.Res.Resources.Device.DisplayMetrics;
            outSize.Set(metrics.WidthPixels, metrics.HeightPixels);
        }

        /// <summary>The app's part of the screen: the whole of it, as no bars take any.</summary>
        public void GetSize(Point outSize) => GetRealSize(outSize);
    }
}
