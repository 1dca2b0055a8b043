// Stand-in for Android.Opengl's GLSurfaceView and EGL14 constants. As on a device, the view runs a
// GL thread once it has a renderer: the thread runs queued events first, and while the view is
// attached to a window and not paused it makes the EGL context through the config chooser and
// context factory, then calls the renderer's OnSurfaceCreated, OnSurfaceChanged on each size
// change and OnDrawFrame once a frame of the stand-in display (60 Hz), on the host's EGL (Mesa,
// off-screen). Pausing drops the window surface, and the context too unless it is to be kept;
// detaching ends the thread. The view last attached is the one the screen shows: a screen capture
// reads the next frame it draws (before the swap) into a PNG file.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;

namespace Android.Opengl
{
    public static class EGL14
    {
        public const int EglSuccess = EGL10.EglSuccess;
        public const int EglAlphaSize = EGL10.EglAlphaSize;
        public const int EglBlueSize = EGL10.EglBlueSize;
        public const int EglGreenSize = EGL10.EglGreenSize;
        public const int EglRedSize = EGL10.EglRedSize;
        public const int EglDepthSize = EGL10.EglDepthSize;
        public const int EglStencilSize = EGL10.EglStencilSize;
        public const int EglNone = EGL10.EglNone;
        public const int EglRenderableType = EGL10.EglRenderableType;
        public const int EglOpenglEs2Bit = 4;
        public const int EglContextClientVersion = EGL10.EglContextClientVersion;
    }

    [Register("android/opengl/GLSurfaceView", DoNotGenerateAcw = true)]
    public class GLSurfaceView : SurfaceView
    {
        const int FrameMilliseconds = 16;

        [Register("android/opengl/GLSurfaceView$Renderer", DoNotGenerateAcw = true)]
        public interface IRenderer : IJavaObject
        {
            void OnDrawFrame(IGL10 gl);
            void OnSurfaceChanged(IGL10 gl, int width, int height);
            void OnSurfaceCreated(IGL10 gl, EGLConfig config);
        }

        [Register("android/opengl/GLSurfaceView$EGLConfigChooser", DoNotGenerateAcw = true)]
        public interface IEGLConfigChooser : IJavaObject
        {
            EGLConfig ChooseConfig(IEGL10 egl, EGLDisplay display);
        }

        [Register("android/opengl/GLSurfaceView$EGLContextFactory", DoNotGenerateAcw = true)]
        public interface IEGLContextFactory : IJavaObject
        {
            EGLContext CreateContext(IEGL10 egl, EGLDisplay display, EGLConfig eglConfig);
            void DestroyContext(IEGL10 egl, EGLDisplay display, EGLContext context);
        }

        readonly object sync = new object();
        readonly Queue<Java.Lang.IRunnable> events = new Queue<Java.Lang.IRunnable>();
        IRenderer renderer;
        IEGLConfigChooser configChooser;
        IEGLContextFactory contextFactory;
        Thread thread;
        bool exiting, paused, sizeChanged = true;
        static GLSurfaceView shown;
        string capturePath;
        System.Threading.Tasks.TaskCompletionSource<bool> captured;

        public GLSurfaceView(Context context) : base(context) { }

        public bool PreserveEGLContextOnPause { get; set; }

        public void SetEGLConfigChooser(IEGLConfigChooser configChooser)
        {
            CheckRenderThreadState();
            this.configChooser = configChooser;
        }

        public void SetEGLContextFactory(IEGLContextFactory factory)
        {
            CheckRenderThreadState();
            contextFactory = factory;
        }

        /// <summary>Sets the renderer and starts the GL thread; the chooser and factory must be set before.</summary>
        public void SetRenderer(IRenderer renderer)
        {
            CheckRenderThreadState();
            // Android's setRenderer supplies a default config chooser and context factory when
            // none is set; this stub throws instead.
            if (configChooser == null || contextFactory == null)
                throw new Java.Lang.IllegalStateException("setRenderer needs an EGL config chooser and context factory on this host");
            this.renderer = renderer;
            StartThread();
        }

        void CheckRenderThreadState()
        {
            if (thread != null)
                throw new Java.Lang.IllegalStateException("setRenderer has already been called for this instance.");
        }

        public virtual void QueueEvent(Java.Lang.IRunnable r)
        {
            if (r == null)
                throw new Java.Lang.IllegalArgumentException("r must not be null");
            lock (sync) {
                events.Enqueue(r);
                Monitor.PulseAll(sync);
            }
        }

        public void QueueEvent(Action r) => QueueEvent(new Java.Lang.Runnable(r));

        /// <summary>
        /// These return without waiting for the GL thread, unlike Android's onPause and onResume,
        /// which block until the thread has paused or resumed.
        /// </summary>
        public void OnPause() => Signal(() => paused = true);
        public void OnResume() => Signal(() => { paused = false; sizeChanged = true; });

        internal override void OnSurfaceSizeChanged() => Signal(() => sizeChanged = true);

        /// <summary>Writes the next frame that the shown GL view draws to a PNG file; false if none is drawn in time.</summary>
        internal static bool CaptureShown(string path, TimeSpan timeout)
        {
            var view = shown;
            if (view == null)
                return false;
            var done = new System.Threading.Tasks.TaskCompletionSource<bool>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
            view.Signal(() => { view.capturePath = path; view.captured = done; });
            return done.Task.Wait(timeout) && done.Task.Result;
        }

        static void WritePng(string path, int width, int height)
        {
            var pixels = new byte[width * height * 4];
            OpenTK.Graphics.ES20.GL.ReadPixels(0, 0, width, height, OpenTK.Graphics.ES20.PixelFormat.Rgba, OpenTK.Graphics.ES20.PixelType.UnsignedByte, pixels);
            using (var bitmap = new SkiaSharp.SKBitmap(new SkiaSharp.SKImageInfo(width, height, SkiaSharp.SKColorType.Rgba8888, SkiaSharp.SKAlphaType.Unpremul))) {
                // GL's rows run bottom-up; a picture's run top-down.
                var row = width * 4;
                var top = new byte[pixels.Length];
                for (int y = 0; y < height; y++)
                    Buffer.BlockCopy(pixels, (height - 1 - y) * row, top, y * row, row);
                System.Runtime.InteropServices.Marshal.Copy(top, 0, bitmap.GetPixels(), top.Length);
                using (var file = System.IO.File.Create(path))
                    bitmap.Encode(file, SkiaSharp.SKEncodedImageFormat.Png, 100);
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            shown = this;
            if (renderer != null && thread == null)
                StartThread();
            Signal(() => { });
        }

        protected override void OnDetachedFromWindow()
        {
            Interlocked.CompareExchange(ref shown, null, this);
            StopThread();
            base.OnDetachedFromWindow();
        }

        protected override void Dispose(bool disposing)
        {
            StopThread();
            base.Dispose(disposing);
        }

        void Signal(Action change)
        {
            lock (sync) {
                change();
                Monitor.PulseAll(sync);
            }
        }

        void StartThread()
        {
            exiting = false;
            sizeChanged = true;
            thread = new Thread(GuardedRun) { Name = "GLThread", IsBackground = true };
            thread.Start();
        }

        /// <summary>Ends the GL thread and waits for it, unless called on it.</summary>
        void StopThread()
        {
            var running = thread;
            if (running == null)
                return;
            Signal(() => exiting = true);
            if (running != Thread.CurrentThread)
                running.Join();
            thread = null;
        }

        void GuardedRun()
        {
            var gl = new GL10();
            var egl = (IEGL10)EGLContext.EGL;
            EGLDisplay display = null;
            EGLConfig config = null;
            EGLContext context = null;
            EGLSurface surface = null;
            var nextFrame = DateTime.UtcNow;
            try {
                while (true) {
                    Java.Lang.IRunnable work = null;
                    bool created = false, changed = false;
                    int width = 0, height = 0;
                    lock (sync) {
                        while (true) {
                            if (exiting)
                                return;
                            if (events.Count > 0) {
                                work = events.Dequeue();
                                break;
                            }
                            if (paused && surface != null) {
                                ReleaseSurface(egl, display, ref surface);
                                if (!PreserveEGLContextOnPause)
                                    ReleaseContext(egl, display, ref context);
                            }
                            var frame = Holder.SurfaceFrame;
                            if (!paused && IsAttachedToWindow && frame.Right > 0 && frame.Bottom > 0) {
                                var wait = (int)(nextFrame - DateTime.UtcNow).TotalMilliseconds;
                                if (wait <= 0) {
                                    changed = sizeChanged || surface == null;
                                    sizeChanged = false;
                                    width = frame.Right;
                                    height = frame.Bottom;
                                    break;
                                }
                                Monitor.Wait(sync, wait);
                            } else {
                                Monitor.Wait(sync);
                            }
                        }
                    }
                    if (work != null) {
                        work.Run();
                        continue;
                    }
                    if (context == null) {
                        display = egl.EglGetDisplay(IEGL10.EglDefaultDisplay);
                        egl.EglInitialize(display, new int[2]);
                        config = configChooser.ChooseConfig(egl, display);
                        context = contextFactory.CreateContext(egl, display, config);
                        if (context == null || context == IEGL10.EglNoContext)
                            throw new Java.Lang.RuntimeException("createContext failed: " + egl.EglGetError());
                        created = true;
                    }
                    if (surface == null) {
                        surface = egl.EglCreateWindowSurface(display, config, (Java.Lang.Object)Holder, null);
                        if (!egl.EglMakeCurrent(display, surface, surface, context))
                            throw new Java.Lang.RuntimeException("eglMakeCurrent failed: " + egl.EglGetError());
                    }
                    if (created)
                        renderer.OnSurfaceCreated(gl, config);
                    if (changed)
                        renderer.OnSurfaceChanged(gl, width, height);
                    renderer.OnDrawFrame(gl);
                    string path;
                    System.Threading.Tasks.TaskCompletionSource<bool> done;
                    lock (sync) {
                        path = capturePath;
                        done = captured;
                        capturePath = null;
                        captured = null;
                    }
                    if (done != null) {
                        try { WritePng(path, width, height); done.SetResult(true); }
                        catch (Exception e) { done.SetException(e); }
                    }
                    // A lost context on swap is not handled here; Android's GL thread recreates
                    // its EGL context and surface when the swap reports EGL_CONTEXT_LOST.
                    egl.EglSwapBuffers(display, surface);
                    nextFrame = DateTime.UtcNow.AddMilliseconds(FrameMilliseconds);
                }
            } finally {
                ReleaseSurface(egl, display, ref surface);
                ReleaseContext(egl, display, ref context);
            }
        }

        static void ReleaseSurface(IEGL10 egl, EGLDisplay display, ref EGLSurface surface)
        {
            if (surface == null)
                return;
            egl.EglMakeCurrent(display, IEGL10.EglNoSurface, IEGL10.EglNoSurface, IEGL10.EglNoContext);
            egl.EglDestroySurface(display, surface);
            surface = null;
        }

        void ReleaseContext(IEGL10 egl, EGLDisplay display, ref EGLContext context)
        {
            if (context == null)
                return;
            contextFactory.DestroyContext(egl, display, context);
            context = null;
        }
    }
}
