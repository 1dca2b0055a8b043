// Stand-in for Javax.Microedition.Khronos.Egl (EGL 1.0 as Android binds it). The host's EGL is
// Mesa's (Debian's libegl1 and libegl-mesa0), on its surfaceless platform: calls hand on to it,
// and a window surface is an off-screen (pbuffer) surface of the window's size, as the host has
// no screen. The first context made current binds OpenTK's GL entry points to it, as the GL
// library of a device is there for the app's GL bindings.
using System;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Javax.Microedition.Khronos.Egl
{
    public static class EGL10
    {
        public const int EglSuccess = 0x3000;
        public const int EglAlphaSize = 0x3021;
        public const int EglBlueSize = 0x3022;
        public const int EglGreenSize = 0x3023;
        public const int EglRedSize = 0x3024;
        public const int EglDepthSize = 0x3025;
        public const int EglStencilSize = 0x3026;
        public const int EglSurfaceType = 0x3033;
        public const int EglNone = 0x3038;
        public const int EglRenderableType = 0x3040;
        public const int EglHeight = 0x3056;
        public const int EglWidth = 0x3057;
        public const int EglContextClientVersion = 0x3098;
        public const int EglPbufferBit = 0x0001;
    }

    [Register("javax/microedition/khronos/egl/EGL", DoNotGenerateAcw = true)]
    public interface IEGL : IJavaObject
    {
    }

    [Register("javax/microedition/khronos/egl/EGL10", DoNotGenerateAcw = true)]
    public interface IEGL10 : IEGL
    {
        static readonly Java.Lang.Object EglDefaultDisplay = null;
        static readonly EGLContext EglNoContext = new EGLContext(IntPtr.Zero);
        static readonly EGLDisplay EglNoDisplay = new EGLDisplay(IntPtr.Zero);
        static readonly EGLSurface EglNoSurface = new EGLSurface(IntPtr.Zero);

        bool EglChooseConfig(EGLDisplay display, int[] attrib_list, EGLConfig[] configs, int config_size, int[] num_config);
        EGLContext EglCreateContext(EGLDisplay display, EGLConfig config, EGLContext share_context, int[] attrib_list);
        EGLSurface EglCreatePbufferSurface(EGLDisplay display, EGLConfig config, int[] attrib_list);
        EGLSurface EglCreateWindowSurface(EGLDisplay display, EGLConfig config, Java.Lang.Object native_window, int[] attrib_list);
        bool EglDestroyContext(EGLDisplay display, EGLContext context);
        bool EglDestroySurface(EGLDisplay display, EGLSurface surface);
        bool EglGetConfigAttrib(EGLDisplay display, EGLConfig config, int attribute, int[] value);
        EGLDisplay EglGetDisplay(Java.Lang.Object native_display);
        int EglGetError();
        bool EglInitialize(EGLDisplay display, int[] major_minor);
        bool EglMakeCurrent(EGLDisplay display, EGLSurface draw, EGLSurface read, EGLContext context);
        bool EglSwapBuffers(EGLDisplay display, EGLSurface surface);
        bool EglTerminate(EGLDisplay display);
    }

    [Register("javax/microedition/khronos/egl/EGLDisplay", DoNotGenerateAcw = true)]
    public class EGLDisplay : Java.Lang.Object
    {
        internal EGLDisplay(IntPtr native) { Native = native; }
        internal IntPtr Native { get; }
    }

    [Register("javax/microedition/khronos/egl/EGLConfig", DoNotGenerateAcw = true)]
    public class EGLConfig : Java.Lang.Object
    {
        internal EGLConfig(IntPtr native) { Native = native; }
        internal IntPtr Native { get; }
    }

    [Register("javax/microedition/khronos/egl/EGLSurface", DoNotGenerateAcw = true)]
    public class EGLSurface : Java.Lang.Object
    {
        internal EGLSurface(IntPtr native) { Native = native; }
        internal IntPtr Native { get; }
    }

    [Register("javax/microedition/khronos/egl/EGLContext", DoNotGenerateAcw = true)]
    public class EGLContext : Java.Lang.Object
    {
        internal EGLContext(IntPtr native) { Native = native; }
        internal IntPtr Native { get; }

        /// <summary>The host's EGL.</summary>
        public static IEGL EGL => Egl.Device;
    }

    /// <summary>EGL 1.0 over Mesa's libEGL.</summary>
    sealed class Egl : Java.Lang.Object, IEGL10
    {
        internal static readonly Egl Device = new Egl();
        const string Lib = "libEGL.so.1";
        const int PlatformSurfacelessMesa = 0x31DD;
        const int OpenGlEsApi = 0x30A0;
        static readonly object bindLock = new object();
        static bool glBound;

        [DllImport(Lib)] static extern IntPtr eglGetProcAddress(string procname);
        [DllImport(Lib)] static extern int eglGetError();
        [DllImport(Lib)] static extern bool eglInitialize(IntPtr dpy, out int major, out int minor);
        [DllImport(Lib)] static extern bool eglTerminate(IntPtr dpy);
        [DllImport(Lib)] static extern bool eglBindAPI(int api);
        [DllImport(Lib)] static extern bool eglChooseConfig(IntPtr dpy, int[] attrib_list, IntPtr[] configs, int config_size, out int num_config);
        [DllImport(Lib)] static extern bool eglGetConfigAttrib(IntPtr dpy, IntPtr config, int attribute, out int value);
        [DllImport(Lib)] static extern IntPtr eglCreateContext(IntPtr dpy, IntPtr config, IntPtr share_context, int[] attrib_list);
        [DllImport(Lib)] static extern bool eglDestroyContext(IntPtr dpy, IntPtr ctx);
        [DllImport(Lib)] static extern IntPtr eglCreatePbufferSurface(IntPtr dpy, IntPtr config, int[] attrib_list);
        [DllImport(Lib)] static extern bool eglDestroySurface(IntPtr dpy, IntPtr surface);
        [DllImport(Lib)] static extern bool eglMakeCurrent(IntPtr dpy, IntPtr draw, IntPtr read, IntPtr ctx);
        [DllImport(Lib)] static extern bool eglSwapBuffers(IntPtr dpy, IntPtr surface);
        [DllImport(Lib)] static extern IntPtr eglGetCurrentContext();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr GetPlatformDisplay(int platform, IntPtr nativeDisplay, IntPtr attribList);

        public int EglGetError() => eglGetError();

        public EGLDisplay EglGetDisplay(Java.Lang.Object native_display)
        {
            // native_display is ignored here: every call looks up eglGetPlatformDisplayEXT and
            // opens Mesa's surfaceless display, where Android uses the display it is given;
            // without that extension, the zero pointer makes the delegate creation throw.
            var getPlatformDisplay = Marshal.GetDelegateForFunctionPointer<GetPlatformDisplay>(eglGetProcAddress("eglGetPlatformDisplayEXT"));
            return new EGLDisplay(getPlatformDisplay(PlatformSurfacelessMesa, IntPtr.Zero, IntPtr.Zero));
        }

        public bool EglInitialize(EGLDisplay display, int[] major_minor)
        {
            var done = eglInitialize(display.Native, out var major, out var minor);
            if (done && major_minor != null && major_minor.Length >= 2) {
                major_minor[0] = major;
                major_minor[1] = minor;
            }
            return done;
        }

        public bool EglTerminate(EGLDisplay display) => eglTerminate(display.Native);

        /// <summary>Configs for off-screen surfaces, as the host's surfaces are.</summary>
        public bool EglChooseConfig(EGLDisplay display, int[] attrib_list, EGLConfig[] configs, int config_size, int[] num_config)
        {
            var attributes = new System.Collections.Generic.List<int> { EGL10.EglSurfaceType, EGL10.EglPbufferBit };
            // The caller's surface-type pair is dropped and a pbuffer pair leads the list, so
            // {SURFACE_TYPE, WINDOW_BIT, RED_SIZE, 8, NONE} is sent as {SURFACE_TYPE, PBUFFER_BIT,
            // RED_SIZE, 8, NONE}, where Android passes the list on unchanged; reading stops at
            // NONE or when no full pair is left.
            for (int i = 0; attrib_list != null && i + 1 < attrib_list.Length && attrib_list[i] != EGL10.EglNone; i += 2)
                if (attrib_list[i] != EGL10.EglSurfaceType)
                    attributes.AddRange(new[] { attrib_list[i], attrib_list[i + 1] });
            attributes.Add(EGL10.EglNone);
            var found = configs == null ? null : new IntPtr[config_size];
            if (!eglChooseConfig(display.Native, attributes.ToArray(), found, configs == null ? 0 : config_size, out var count))
                return false;
            num_config[0] = count;
            for (int i = 0; found != null && i < count; i++)
                configs[i] = new EGLConfig(found[i]);
            return true;
        }

        public bool EglGetConfigAttrib(EGLDisplay display, EGLConfig config, int attribute, int[] value)
        {
            var done = eglGetConfigAttrib(display.Native, config.Native, attribute, out var found);
            value[0] = found;
            return done;
        }

        public EGLContext EglCreateContext(EGLDisplay display, EGLConfig config, EGLContext share_context, int[] attrib_list)
        {
            eglBindAPI(OpenGlEsApi);
            var context = eglCreateContext(display.Native, config.Native, share_context?.Native ?? IntPtr.Zero, attrib_list);
            return context == IntPtr.Zero ? IEGL10.EglNoContext : new EGLContext(context);
        }

        public EGLSurface EglCreatePbufferSurface(EGLDisplay display, EGLConfig config, int[] attrib_list)
        {
            var surface = eglCreatePbufferSurface(display.Native, config.Native, attrib_list);
            return surface == IntPtr.Zero ? IEGL10.EglNoSurface : new EGLSurface(surface);
        }

        /// <summary>An off-screen surface the size of the window (a surface holder's frame).</summary>
        public EGLSurface EglCreateWindowSurface(EGLDisplay display, EGLConfig config, Java.Lang.Object native_window, int[] attrib_list)
        {
            // Only a surface holder is accepted here, and any other object fails the cast, whereas
            // Android also takes a Surface, SurfaceView or SurfaceTexture. attrib_list is ignored,
            // and the size is the frame's right and bottom edges, so a frame from 0,0 to 1080,1920
            // gives a 1080 by 1920 pbuffer.
            var frame = ((Android.Views.ISurfaceHolder)native_window).SurfaceFrame;
            return EglCreatePbufferSurface(display, config, new[] { EGL10.EglWidth, frame.Right, EGL10.EglHeight, frame.Bottom, EGL10.EglNone });
        }

        public bool EglDestroyContext(EGLDisplay display, EGLContext context) => eglDestroyContext(display.Native, context.Native);
        public bool EglDestroySurface(EGLDisplay display, EGLSurface surface) => eglDestroySurface(display.Native, surface.Native);
        /// <summary>
        /// On these pbuffer surfaces a swap has no effect under EGL, so nothing is posted to a
        /// screen as it is on a device.
        /// </summary>
        public bool EglSwapBuffers(EGLDisplay display, EGLSurface surface) => eglSwapBuffers(display.Native, surface.Native);

        public bool EglMakeCurrent(EGLDisplay display, EGLSurface draw, EGLSurface read, EGLContext context)
        {
            if (!eglMakeCurrent(display.Native, draw.Native, read.Native, context.Native))
                return false;
            if (context.Native != IntPtr.Zero)
                BindGl(context.Native);
            return true;
        }

        /// <summary>Loads OpenTK's ES entry points through EGL once; they serve every context.</summary>
        static void BindGl(IntPtr context)
        {
            lock (bindLock) {
                if (glBound)
                    return;
                var graphicsContext = new OpenTK.Graphics.GraphicsContext(new OpenTK.ContextHandle(context), name => eglGetProcAddress(name),
                    () => new OpenTK.ContextHandle(eglGetCurrentContext()));
                graphicsContext.LoadAll();
                glBound = true;
            }
        }
    }
}
