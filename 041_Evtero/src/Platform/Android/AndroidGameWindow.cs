/*
 * Provides Android GL plumbing: Java runnables that a caller can block on until Run has finished,
 * an EGL config chooser and an EGL context factory. The chooser asks EGL for an ES3-capable config
 * on newer SDKs and falls back to ES2, using stencil and depth sizes from a FrameBufferFormat. The
 * factory creates the main context at the requested or default version and steps down on failure.
 * It also creates a secondary shared context with a 1x1 pbuffer surface, announces it through an
 * event and tears both down together.
 */
using System;
using Evtero.Exceptions;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Evtero.Platform.Android.Input;
using Rectangle = Evtero.Rectangle;
using Point = Evtero.Point;
using Android.Opengl;
using Javax.Microedition.Khronos.Egl;
using System.Threading;
using Evtero.Graphics;

namespace Evtero.Platform.Android
{
    /// <summary>
    /// Base class for runnables that can be waited on until they have run.
    /// </summary>
    public abstract class WaitableRunnable : Java.Lang.Object, Java.Lang.IRunnable
    {
        /// <summary>
        /// Starts unsignaled. Because it auto-resets, each Set releases a single WaitOne and then
        /// closes again.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent;

        /// <summary>
        /// Real run implimentation
        /// </summary>
        protected abstract void DoRun();

        protected WaitableRunnable()
        {
            _autoResetEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// As defined by the interface.
        /// </summary>
        public void Run()
        {
            DoRun();
            // Set comes after DoRun, so WaitOne returns only once DoRun has returned normally.
            _autoResetEvent.Set();
        }

        public void WaitOne()
        {
            _autoResetEvent.WaitOne();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _autoResetEvent.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class DisposeRunnable : WaitableRunnable
    {
        private readonly IDisposable _disposable;
        
        public DisposeRunnable(IDisposable disposable)
        {
            _disposable = disposable;
        }
        
        protected override void DoRun()
        {
            // Disposal happens inside Run, so a waiter knows the object is disposed once WaitOne
            // returns.
            _disposable.Dispose();
        }
    }

    public class ActionRunnable : WaitableRunnable
    {
        private readonly Action _action;

        public ActionRunnable(Action action)
        {
            _action = action;
        }

        protected override void DoRun()
        {
            _action();
        }
    }

    public class EglConfigChooser : Java.Lang.Object, GLSurfaceView.IEGLConfigChooser
    {

        /// <summary>
        /// Flat key/value list ending in EglNone. The value slots are at index 1 (renderable type),
        /// 3 (stencil), 5, 7 and 9 (8-bit red, green, blue), 11 (alpha 0) and 13 (depth).
        /// </summary>
        private readonly int[] _configAttributes =
        {
            12352, //EGL_RENDERABLE_TYPE
            0,
            EGL14.EglStencilSize, 0,
            EGL14.EglRedSize, 8,
            EGL14.EglGreenSize, 8,
            EGL14.EglBlueSize, 8,
            EGL14.EglAlphaSize, 0,
            EGL14.EglDepthSize, 0,
            EGL14.EglNone
        };

        /// <summary>
        /// Receives the match count from EglChooseConfig; as a fresh array it starts at zero.
        /// </summary>
        private readonly int[] _numConfigs = new int[1];
        
        public EglConfigChooser(FrameBufferFormat format)
        {
            // Index 3 holds the stencil value and index 13 the depth value in the list above.
            _configAttributes[3] = format.Stencil;
            _configAttributes[13] = format.Depth;
        }

        #region IEGLConfigChooser Members

        public EGLConfig ChooseConfig(IEGL10 egl, EGLDisplay display)
        {
            // On SDK 17 or lower the ES3 query is skipped; the count is still zero on the first
            // call, so the ES2 branch runs.
            if ((int)Build.VERSION.SdkInt > 17)
            {
                _configAttributes[1] = 64; //EGL_OPENGL_ES3_BIT_KHR

                // With a null array and size 0, this call only counts matching configs into
                // _numConfigs.
                egl.EglChooseConfig(display, _configAttributes, null, 0, _numConfigs);
            }

            if (_numConfigs[0] == 0)
            {
                // The ES2 fallback keeps every other attribute and swaps only the renderable-type
                // bit.
                _configAttributes[1] = EGL14.EglOpenglEs2Bit;
                egl.EglChooseConfig(display, _configAttributes, null, 0, _numConfigs);
            }

            if (_numConfigs[0] == 0)
            {
                throw new EvteroFatalException("GL config not supported by this device");
            }

            // get the list of configurations that meet or exceed our requirements
            var configs = new EGLConfig[_numConfigs[0]];
            // The second call fills an array sized by the count. EGL returns matches in its own
            // sort order, and the first one is used.
            egl.EglChooseConfig(display, _configAttributes, configs, configs.Length, _numConfigs);

            // Return the first configuration
            return configs[0];
        }

        #endregion
    }

    public class EglContextFactory : Java.Lang.Object, GLSurfaceView.IEGLContextFactory
    {
        public event Action<IEGL10, EGLDisplay, EGLContext, EGLSurface> SecondaryContextCreated;
        public event Action SecondaryContextDestroyed;

        private readonly int _glVersion;
        private EGLContext _secondaryContext;
        private EGLSurface _secondarySurface;
        /// <summary>
        /// Size of the offscreen pbuffer that gives the secondary context a surface.
        /// </summary>
        private static readonly int[] SurfaceAttrubutes =
        {
            EGL10.EglWidth, 1,
            EGL10.EglHeight, 1,
            EGL10.EglNone
        };

        /// <summary>
        /// Index 1 holds the client version and is rewritten on every CreateContext call; Version
        /// reads back the value last used.
        /// </summary>
        private readonly int[] _contextAttributes =
            {EGL14.EglContextClientVersion, 0, EGL10.EglNone};

        private readonly int[] _value = new int[1];

        public int Version { get { return _contextAttributes[1]; } }

        public EglContextFactory(int glVersion)
        {
            _glVersion = glVersion;
        }

        #region IEGLContextFactory Members

        public EGLContext CreateContext(IEGL10 egl, EGLDisplay display, EGLConfig config)
        {
            // Reads the config's renderable-type bits into _value so ES3 support can be checked
            // below.
            egl.EglGetConfigAttrib(display, config, EGL14.EglRenderableType, _value);

            #region Version Checking/Setting

            // Always start with the requested version to see if it's supported
            // If this errors it will do so silently.
            _contextAttributes[1] = _glVersion;

            // Still here, not supported, do normal version checking and set
            // default to OpenGL ES 2.0                        
            if ((int)Build.VERSION.SdkInt <= 17 || (_value[0] & 64 /*EGL_OPENGL_ES3_BIT_KHR*/) == 0)
                _contextAttributes[1] = 2;
            #endregion

            // Try to create a context, bringing down the GL Version number by 1 with each attempt
            EGLContext context = null;
            // Example: with 3 requested and the ES3 bit set, a failed 3 drops to 2. If 2 also
            // fails, the version reaches 1 and a fatal exception is thrown, so ES 1.x is never
            // tried.
            while (context == null)
            {
                context = egl.EglCreateContext(display, config, IEGL10.EglNoContext, _contextAttributes);

                // check to see if there was a problem
                if (egl.EglGetError() != EGL10.EglSuccess)
                {
                    context = null;
                    _contextAttributes[1]--;

                    if (_contextAttributes[1] <= 1)
                        throw new EvteroFatalException("Failed to create GL context");
                }
            }

            // The main context is passed as the share context, so both contexts share GL objects
            // such as textures and buffers at the same client version.
            _secondaryContext = egl.EglCreateContext(display, config, context, _contextAttributes);
            _secondarySurface = egl.EglCreatePbufferSurface(display, config, SurfaceAttrubutes);

            if (SecondaryContextCreated != null)
                SecondaryContextCreated(egl, display, _secondaryContext, _secondarySurface);

            return context;
        }

        public void DestroyContext(IEGL10 egl, EGLDisplay display, EGLContext context)
        {
            // allow user to destroy the rendering context
            if (SecondaryContextDestroyed != null) 
                SecondaryContextDestroyed();

            // This runs after the SecondaryContextDestroyed handlers, so they still saw a live
            // secondary context; the main context and the pbuffer surface are destroyed after it.
            egl.EglDestroyContext(display, _secondaryContext);
            egl.EglDestroyContext(display, context);
            egl.EglDestroySurface(display, _secondarySurface);
        }

        #endregion
    }
}
