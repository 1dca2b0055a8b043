/*
 * Creates a windowless OpenGL ES 2 context through EGL so the graphics tests can make real GL
 * calls. The constructor gets the surfaceless display through an extension entry point and
 * initialises it. It binds the ES API, creates a client-version-2 context and makes it current
 * with no draw or read surface. It then wraps the context in an OpenTK GraphicsContext, whose
 * function lookup and current-context query both go back to EGL, and loads OpenTK's entry points.
 * Dispose releases OpenTK's wrapper first, then unbinds and destroys the EGL context.
 */
using System;
using System.Runtime.InteropServices;
using OpenTK;
using OpenTK.Graphics;

namespace Graphics.Tests
{
    /// <summary>
    /// An OpenGL ES 2 context without a window, from Mesa's surfaceless EGL platform (software
    /// rendering), made current on the calling thread, with OpenTK's entry points loaded from it.
    /// </summary>
    internal sealed class EglContext : IDisposable
    {
        /// <summary>
        /// Every P/Invoke below binds to this library, so it must be on the loader's path or the
        /// first call throws DllNotFoundException.
        /// </summary>
        private const string Lib = "libEGL.so.1";
        /// <summary>
        /// Raw EGL enum values; ContextClientVersion and None make up the attribute list in the
        /// constructor, with None ending it.
        /// </summary>
        private const int PlatformSurfacelessMesa = 0x31DD;
        private const int OpenGlEsApi = 0x30A0;
        private const int ContextClientVersion = 0x3098;
        private const int None = 0x3038;

        [DllImport(Lib)] private static extern IntPtr eglGetProcAddress(string name);
        [DllImport(Lib)] private static extern bool eglInitialize(IntPtr display, out int major, out int minor);
        [DllImport(Lib)] private static extern bool eglBindAPI(int api);
        [DllImport(Lib)] private static extern IntPtr eglCreateContext(IntPtr display, IntPtr config, IntPtr share, int[] attributes);
        [DllImport(Lib)] private static extern bool eglMakeCurrent(IntPtr display, IntPtr draw, IntPtr read, IntPtr context);
        [DllImport(Lib)] private static extern bool eglDestroyContext(IntPtr display, IntPtr context);
        [DllImport(Lib)] private static extern IntPtr eglGetCurrentContext();

        /// <summary>
        /// Signature of eglGetPlatformDisplayEXT, which is looked up by name at run time rather
        /// than bound with DllImport.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr GetPlatformDisplayExt(int platform, IntPtr nativeDisplay, IntPtr attributes);

        private readonly IntPtr _display;
        private readonly IntPtr _context;
        private readonly GraphicsContext _graphicsContext;

        public EglContext()
        {
            var getPlatformDisplay = Marshal.GetDelegateForFunctionPointer<GetPlatformDisplayExt>(
                eglGetProcAddress("eglGetPlatformDisplayEXT"));
            // The surfaceless platform is given no native display and no attribute list.
            _display = getPlatformDisplay(PlatformSurfacelessMesa, IntPtr.Zero, IntPtr.Zero);
            // The short-circuit keeps eglInitialize from running on a zero display; the version
            // numbers it reports are discarded.
            if (_display == IntPtr.Zero || !eglInitialize(_display, out _, out _))
                throw new InvalidOperationException("No surfaceless EGL display");
            // Binding the API must come before eglCreateContext, because EGL creates the new
            // context for the API bound on this thread.
            eglBindAPI(OpenGlEsApi);
            // No config is passed; the attribute list asks for client version 2.
            _context = eglCreateContext(_display, IntPtr.Zero, IntPtr.Zero, new[] { ContextClientVersion, 2, None });
            // No draw or read surface is bound, so rendering has to go to a framebuffer object,
            // which GlTestGameView creates.
            if (_context == IntPtr.Zero || !eglMakeCurrent(_display, IntPtr.Zero, IntPtr.Zero, _context))
                throw new InvalidOperationException("No OpenGL ES 2 context");
            // LoadAll runs after eglMakeCurrent, so OpenTK resolves the functions through
            // eglGetProcAddress while this context is current.
            _graphicsContext = new GraphicsContext(new ContextHandle(_context), name => eglGetProcAddress(name),
                () => new ContextHandle(eglGetCurrentContext()));
            _graphicsContext.LoadAll();
        }

        public void Dispose()
        {
            // OpenTK keeps each context's handle until it is disposed: EGL may hand the next context the same handle.
            _graphicsContext.Dispose();
            // Unbinds the context from this thread before destroying it; the results of both calls
            // are ignored.
            eglMakeCurrent(_display, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            eglDestroyContext(_display, _context);
        }
    }
}
