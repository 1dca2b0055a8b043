// Stand-in for Javax.Microedition.Khronos.Egl (EGL 1.0 as Android binds it). The host has no GPU:
// its EGL hands out displays, configs, contexts and surfaces as plain objects and keeps EGL's
// rules (a config matches what the device offers, a context's client version must be 1 to 3,
// each thread has its last error and its current context), so the callers' choices run as on a
// device; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Javax.Microedition.Khronos.Egl
{
    public static class EGL10
    {
        public const int EglSuccess = 0x3000;
        public const int EglNotInitialized = 0x3001;
        public const int EglBadAttribute = 0x3004;
        public const int EglBadContext = 0x3006;
        public const int EglBadMatch = 0x3009;
        public const int EglBufferSize = 0x3020;
        public const int EglAlphaSize = 0x3021;
        public const int EglBlueSize = 0x3022;
        public const int EglGreenSize = 0x3023;
        public const int EglRedSize = 0x3024;
        public const int EglDepthSize = 0x3025;
        public const int EglStencilSize = 0x3026;
        public const int EglNone = 0x3038;
        public const int EglRenderableType = 0x3040;
        public const int EglHeight = 0x3056;
        public const int EglWidth = 0x3057;
        public const int EglContextClientVersion = 0x3098;
    }

    [Register("javax/microedition/khronos/egl/EGL", DoNotGenerateAcw = true)]
    public interface IEGL : IJavaObject
    {
    }

    [Register("javax/microedition/khronos/egl/EGL10", DoNotGenerateAcw = true)]
    public interface IEGL10 : IEGL
    {
        static readonly Java.Lang.Object EglDefaultDisplay = null;
        static readonly EGLContext EglNoContext = new EGLContext(null, 0);
        static readonly EGLDisplay EglNoDisplay = new EGLDisplay();
        static readonly EGLSurface EglNoSurface = new EGLSurface(0, 0);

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
        internal EGLDisplay() { }
    }

    [Register("javax/microedition/khronos/egl/EGLConfig", DoNotGenerateAcw = true)]
    public class EGLConfig : Java.Lang.Object
    {
        internal readonly Dictionary<int, int> Attributes;
        internal EGLConfig(Dictionary<int, int> attributes) { Attributes = attributes; }
    }

    [Register("javax/microedition/khronos/egl/EGLSurface", DoNotGenerateAcw = true)]
    public class EGLSurface : Java.Lang.Object
    {
        internal EGLSurface(int width, int height) { Width = width; Height = height; }
        internal int Width { get; }
        internal int Height { get; }
        internal bool Destroyed;
    }

    [Register("javax/microedition/khronos/egl/EGLContext", DoNotGenerateAcw = true)]
    public class EGLContext : Java.Lang.Object
    {
        internal EGLContext(EGLContext shareContext, int clientVersion)
        {
            ShareContext = shareContext;
            ClientVersion = clientVersion;
        }

        internal EGLContext ShareContext { get; }
        internal int ClientVersion { get; }
        internal bool Destroyed;

        /// <summary>The host's EGL.</summary>
        public static IEGL EGL => Egl.Device;
    }

    /// <summary>The EGL of the stand-in device: RGBA 8888 with up to 24 depth and 8 stencil bits,
    /// OpenGL ES 2 and 3.</summary>
    sealed class Egl : Java.Lang.Object, IEGL10
    {
        internal static readonly Egl Device = new Egl();
        const int Es2Bit = 4, Es3Bit = 64;
        static readonly Dictionary<int, int> offered = new Dictionary<int, int> {
            [EGL10.EglRedSize] = 8, [EGL10.EglGreenSize] = 8, [EGL10.EglBlueSize] = 8, [EGL10.EglAlphaSize] = 8,
            [EGL10.EglBufferSize] = 32, [EGL10.EglDepthSize] = 24, [EGL10.EglStencilSize] = 8,
            [EGL10.EglRenderableType] = Es2Bit | Es3Bit,
        };
        readonly EGLDisplay display = new EGLDisplay();
        [ThreadStatic] static int error;
        [ThreadStatic] static EGLContext current;
        bool initialized;

        bool Fail(int code)
        {
            error = code;
            return false;
        }

        bool Check(EGLDisplay d) => d == display ? initialized || Fail(EGL10.EglNotInitialized) : Fail(EGL10.EglBadMatch);

        public int EglGetError()
        {
            var last = error == 0 ? EGL10.EglSuccess : error;
            error = EGL10.EglSuccess;
            return last;
        }

        public EGLDisplay EglGetDisplay(Java.Lang.Object native_display) => display;

        public bool EglInitialize(EGLDisplay d, int[] major_minor)
        {
            if (d != display)
                return Fail(EGL10.EglBadMatch);
            initialized = true;
            if (major_minor != null && major_minor.Length >= 2) {
                major_minor[0] = 1;
                major_minor[1] = 4;
            }
            return true;
        }

        public bool EglTerminate(EGLDisplay d)
        {
            initialized = false;
            return d == display;
        }

        /// <summary>The one config of the device, if it meets every attribute asked for.</summary>
        public bool EglChooseConfig(EGLDisplay d, int[] attrib_list, EGLConfig[] configs, int config_size, int[] num_config)
        {
            if (!Check(d))
                return false;
            var matches = true;
            for (int i = 0; attrib_list != null && i + 1 < attrib_list.Length && attrib_list[i] != EGL10.EglNone; i += 2) {
                int name = attrib_list[i], value = attrib_list[i + 1];
                if (!offered.TryGetValue(name, out var has))
                    return Fail(EGL10.EglBadAttribute);
                matches &= name == EGL10.EglRenderableType ? (value & ~has) == 0 : value <= has;
            }
            num_config[0] = matches ? 1 : 0;
            if (matches && configs != null && config_size > 0)
                configs[0] = new EGLConfig(offered);
            return true;
        }

        public bool EglGetConfigAttrib(EGLDisplay d, EGLConfig config, int attribute, int[] value)
        {
            if (!Check(d))
                return false;
            if (!config.Attributes.TryGetValue(attribute, out var found))
                return Fail(EGL10.EglBadAttribute);
            value[0] = found;
            return true;
        }

        public EGLContext EglCreateContext(EGLDisplay d, EGLConfig config, EGLContext share_context, int[] attrib_list)
        {
            if (!Check(d))
                return IEGL10.EglNoContext;
            var version = 1;
            for (int i = 0; attrib_list != null && i + 1 < attrib_list.Length && attrib_list[i] != EGL10.EglNone; i += 2)
                if (attrib_list[i] == EGL10.EglContextClientVersion)
                    version = attrib_list[i + 1];
            if (version < 1 || version > 3 || version == 2 && (config.Attributes[EGL10.EglRenderableType] & Es2Bit) == 0) {
                Fail(EGL10.EglBadMatch);
                return IEGL10.EglNoContext;
            }
            return new EGLContext(share_context == IEGL10.EglNoContext ? null : share_context, version);
        }

        public EGLSurface EglCreatePbufferSurface(EGLDisplay d, EGLConfig config, int[] attrib_list)
        {
            if (!Check(d))
                return IEGL10.EglNoSurface;
            int width = 0, height = 0;
            for (int i = 0; attrib_list != null && i + 1 < attrib_list.Length && attrib_list[i] != EGL10.EglNone; i += 2) {
                if (attrib_list[i] == EGL10.EglWidth)
                    width = attrib_list[i + 1];
                else if (attrib_list[i] == EGL10.EglHeight)
                    height = attrib_list[i + 1];
            }
            return new EGLSurface(width, height);
        }

        /// <summary>A surface over the native window (a surface holder) at its size.</summary>
        public EGLSurface EglCreateWindowSurface(EGLDisplay d, EGLConfig config, Java.Lang.Object native_window, int[] attrib_list)
        {
            if (!Check(d))
                return IEGL10.EglNoSurface;
            var frame = (native_window as Android.Views.ISurfaceHolder)?.SurfaceFrame;
            return new EGLSurface(frame?.Right ?? 0, frame?.Bottom ?? 0);
        }

        public bool EglDestroyContext(EGLDisplay d, EGLContext context)
        {
            if (!Check(d))
                return false;
            if (context == null || context == IEGL10.EglNoContext)
                return Fail(EGL10.EglBadContext);
            context.Destroyed = true;
            return true;
        }

        public bool EglDestroySurface(EGLDisplay d, EGLSurface surface)
        {
            if (!Check(d))
                return false;
            surface.Destroyed = true;
            return true;
        }

        public bool EglMakeCurrent(EGLDisplay d, EGLSurface draw, EGLSurface read, EGLContext context)
        {
            if (!Check(d))
                return false;
            if (context != IEGL10.EglNoContext && (context == null || context.Destroyed || draw == null || draw.Destroyed))
                return Fail(EGL10.EglBadMatch);
            current = context == IEGL10.EglNoContext ? null : context;
            return true;
        }

        public bool EglSwapBuffers(EGLDisplay d, EGLSurface surface)
        {
            if (!Check(d))
                return false;
            return current != null && !surface.Destroyed || Fail(EGL10.EglBadMatch);
        }
    }
}
