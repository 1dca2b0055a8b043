// Stand-in for Android.Views' SurfaceView, its surface holder and Surface: the surface is the
// view's size, or the fixed size set on its holder; a Surface made over a SurfaceTexture is where a
// producer (a video player) would draw. No pixels are kept, as the host has no screen.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/SurfaceHolder", DoNotGenerateAcw = true)]
    public interface ISurfaceHolder : IJavaObject
    {
        void SetFixedSize(int width, int height);
        Rect SurfaceFrame { get; }
    }

    [Register("android/view/SurfaceView", DoNotGenerateAcw = true)]
    public class SurfaceView : View
    {
        readonly SurfaceHolder holder;

        public SurfaceView(Context context) : base(context) { holder = new SurfaceHolder(this); }

        public ISurfaceHolder Holder => holder;

        /// <summary>Called when the holder's surface size changes.</summary>
        internal virtual void OnSurfaceSizeChanged() { }

        sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            readonly SurfaceView view;
            int fixedWidth, fixedHeight;

            public SurfaceHolder(SurfaceView view) { this.view = view; }

            public void SetFixedSize(int width, int height)
            {
                if (width == fixedWidth && height == fixedHeight)
                    return;
                fixedWidth = width;
                fixedHeight = height;
                view.OnSurfaceSizeChanged();
            }

            public Rect SurfaceFrame
            {
                get {
                    var frame = new Rect();
                    frame.Set(0, 0, fixedWidth > 0 ? fixedWidth : view.Width, fixedHeight > 0 ? fixedHeight : view.Height);
                    return frame;
                }
            }
        }
    }

    [Register("android/view/Surface", DoNotGenerateAcw = true)]
    public class Surface : Java.Lang.Object
    {
        public Surface(SurfaceTexture surfaceTexture) { SurfaceTexture = surfaceTexture; }

        internal SurfaceTexture SurfaceTexture { get; private set; }
        public bool IsValid => SurfaceTexture != null;

        public void Release() => SurfaceTexture = null;

        protected override void Dispose(bool disposing)
        {
            Release();
            base.Dispose(disposing);
        }
    }
}
