/*
 * Bridges the game to a native shared SDK on Android. It reads device paths and properties from a
 * Java context object over JNI, initializes the native app, loads a fixed set of JavaScript files
 * and creates a global SDK object inside the native script engine. After that, lifecycle, frame
 * update, render, touch and back-button calls pass one-to-one to SharedSdkWrapper. Event
 * subscriptions and promise resolution are sent as named script function calls, with their
 * arguments converted by NativeSdkUtils. Platform data is sent once per instance, but the rest of
 * initialization runs again on every NativeInitApp call.
 */
using System;
using System.Linq;
using ZALVETIA.Android.SharedSdkJava;
using XLog;
using Evtero;
using Evtero.Scene.V3;
using Android.App;
using Android.Runtime;
using Java.Interop;
using Slots.Common;

namespace ZALVETIA.Android.ShareableSlots
{
    public class ShareableNativeSdk : IShareableNativeSdk, IDisposable
    {
        /// <summary>
        /// Relative root passed to InitPlatformData and prefixed to each script path loaded in
        /// InitJavaScriptSdk.
        /// </summary>
        private const string SdkLocalPath = "Data/SharedSdk";

        static readonly Logger Log = LogManager.Default.GetLogger("ShareableNativeSdk");

        /// <summary>
        /// Java-side context built from the application context. Its JNI handle goes to native init
        /// and reload, and its methods supply the platform strings.
        /// </summary>
        private readonly SharedSdkJavaContext _sdkContext;
        private readonly Game _game;
        /// <summary>
        /// Set after the first InitPlatformData so that a repeated NativeInitApp skips it.
        /// </summary>
        private bool _isPlatformDataInitialized;

        public ShareableNativeSdk(Game game)
        {
            _game = game;
            _sdkContext = new SharedSdkJavaContext(Application.Context);
        }

        public void NativeDestroyApp()
        {
            SharedSdkWrapper.NativeDestroyApp();
        }

        public void NativeInitApp()
        {
            Log.Info("SHARED_SDK ShareableNativeSdk NativeInitApp");
            // Order matters here: platform data is sent first, then the native app is initialized
            // and resumed, and only then are the scripts loaded.
            if (!_isPlatformDataInitialized)
            {
                InitPlatformData();
                _isPlatformDataInitialized = true;
            }

            InitApp();
            InitJavaScriptSdk();
        }

        /// <summary>
        /// Each value is fetched by looking up a Java method by name and JNI signature on the
        /// context's class and invoking it on the context handle. TransferLocalRef lets the string
        /// conversion release each returned local reference.
        /// </summary>
        private void InitPlatformData()
        {
            var filesPath = JNIEnv.GetString(
                JNIEnv.CallObjectMethod(
                    _sdkContext.Handle,
                    JNIEnv.GetMethodID(_sdkContext.Class.Handle,
                        "GetFilesDirAbsolutePath",
                        "()Ljava/lang/String;")
                ),
                JniHandleOwnership.TransferLocalRef);
            var cachePath = JNIEnv.GetString(
                JNIEnv.CallObjectMethod(
                    _sdkContext.Handle,
                    JNIEnv.GetMethodID(_sdkContext.Class.Handle,
                        "GetCacheDirAbsolutePath",
                        "()Ljava/lang/String;")
                ),
                JniHandleOwnership.TransferLocalRef);
            var userAgent = JNIEnv.GetString(
                JNIEnv.CallObjectMethod(
                    _sdkContext.Handle,
                    JNIEnv.GetMethodID(_sdkContext.Class.Handle,
                        "GetUserAgent",
                        "()Ljava/lang/String;")
                ),
                JniHandleOwnership.TransferLocalRef);
            var platform = JNIEnv.GetString(
                JNIEnv.CallObjectMethod(
                    _sdkContext.Handle,
                    JNIEnv.GetMethodID(_sdkContext.Class.Handle,
                        "GetPlatform",
                        "()Ljava/lang/String;")
                ),
                JniHandleOwnership.TransferLocalRef);
            var apiLevel = JNIEnv.CallIntMethod(
                _sdkContext.Handle,
                JNIEnv.GetMethodID(_sdkContext.Class.Handle,
                    "GetApiLevel",
                    "()I")
            );

            Log.Info($"SHARED_SDK ShareableNativeSdk SharedSdkWrapper.InitPlatformData");
            // The two trailing zeros are passed for the default and decoder thread counts. The
            // returned code is only logged, so this method returns normally whatever it is.
            var initResult = SharedSdkWrapper.InitPlatformData(SdkLocalPath, filesPath, cachePath, userAgent, platform,
                apiLevel, 0, 0);
            Log.Info($"SHARED_SDK ShareableNativeSdk SharedSdkWrapper.InitPlatformDataResult is {initResult}");
        }

        private void InitApp()
        {
            // Gets the process JavaVM pointer. Native code receives it together with the current
            // thread's JNIEnv and JNI handles to the SDK context and the asset manager.
            JniEnvironment.References.GetJavaVM(out IntPtr vm);


            Log.Info($"SHARED_SDK ShareableNativeSdk SharedSdkWrapper.NativeInitApp");
            var initResult = SharedSdkWrapper.NativeInitApp(
                vm,
                (int)JniEnvironment.Runtime.JniVersion,
                JNIEnv.Handle,
                JNIEnv.ToJniHandle(_sdkContext),
                JNIEnv.ToJniHandle(Application.Context.Assets));
            Log.Info($"SHARED_SDK ShareableNativeSdk SharedSdkWrapper.NativeInitAppResult is {initResult}");

            Log.Info($"SHARED_SDK ShareableNativeSdk SharedSdkWrapper.OnGameViewCreated");
            // The native view is sized from the game view's current display mode before the frame
            // rate is set and the native side is resumed.
            SharedSdkWrapper.OnGameViewCreated(_game.GameView.CurrentDisplayMode.Width,
                _game.GameView.CurrentDisplayMode.Height);

            Log.Info($"SHARED_SDK ShareableNativeSdk SharedSdkWrapper.NativeSetFps");
            SharedSdkWrapper.NativeSetFps(60);

            Log.Info($"SHARED_SDK ShareableNativeSdk SharedSdkWrapper.NativeOnResume");
            SharedSdkWrapper.NativeOnResume();
        }

        /// <summary>
        /// Loads four scripts in a fixed order and throws on the first failure, so no later script
        /// is loaded. The inline function then creates window.sc_SDK from the native game view only
        /// when it is absent, so repeated initialization keeps the existing object.
        /// </summary>
        private void InitJavaScriptSdk()
        {
            if (!SharedSdkWrapper.NativeLoadScript(SdkLocalPath + "/shm-sdk.js"))
            {
                Log.Info("SHARED_SDK ShareableNativeSdk ERROR shm-sdk.js failed to load.");
                throw new Exception("shm-sdk.js failed to load.");
            }

            if (!SharedSdkWrapper.NativeLoadScript(SdkLocalPath + "/promises-map.js"))
            {
                Log.Info("SHARED_SDK ShareableNativeSdk ERROR promises-map.js failed to load.");
                throw new Exception("promises-map.js failed to load.");
            }

            if (!SharedSdkWrapper.NativeLoadScript(SdkLocalPath + "/container-utils.js"))
            {
                Log.Info("SHARED_SDK ShareableNativeSdk ERROR container-utils.js failed to load.");
                throw new Exception("container-utils.js failed to load.");
            }

            if (!SharedSdkWrapper.NativeLoadScript(SdkLocalPath + "/overrides.js"))
            {
                Log.Info("SHARED_SDK ShareableNativeSdk ERROR overrides.js failed to load.");
                throw new Exception("overrides.js failed to load.");
            }

            NativeExecuteScript(
                @"(function() {
   if (window.sc_SDK) {
      log(""window already has sc_SDK"");
   } else {
      const canvas = __native.getGameView();
      window.sc_SDK = new sdk.SDK(canvas);
      if (window.sc_SDK) {
         log(""initialized sdk."");
      }
      else {
         log(""failed to initialize sdk."");
      }
   }
})()");
        }

        /// <summary>
        /// Reload receives the calling thread's JNIEnv and a fresh JNI handle to the same SDK
        /// context used at init.
        /// </summary>
        public void NativeReloadApp()
        {
            SharedSdkWrapper.NativeReloadApp(JNIEnv.Handle, JNIEnv.ToJniHandle(_sdkContext));
        }

        public void NativeBackPressed()
        {
            SharedSdkWrapper.NativeBackPressed();
        }

        public bool NativeExecuteScript(string script)
        {
            return SharedSdkWrapper.NativeExecuteScript(script);
        }

        /// <summary>
        /// Every argument is converted before the native call, so one unsupported type throws and
        /// the function is never invoked. The array length is passed as the count. For example,
        /// SubscribeToEvent sends five handles: three strings, the callback and a bool.
        /// </summary>
        public bool NativeExecuteFunction(string functionName, params object[] args)
        {
            var argsNative = args.Select(NativeSdkUtils.ObjectToNativeArg).ToArray();
            return SharedSdkWrapper.NativeExecuteFunction(functionName, argsNative, argsNative.Length);
        }

        public void NativeUpdate(double timeMs)
        {
            SharedSdkWrapper.NativeUpdate(timeMs);
        }

        public void NativeRender(ContainerNode node)
        {
            SharedSdkWrapper.NativeRender();
        }

        public void NativePause()
        {
            SharedSdkWrapper.NativeOnPause();
        }

        public void NativeResume()
        {
            SharedSdkWrapper.NativeOnResume();
        }

        public void SubscribeToEvent(string containerId, string topic, string @event,
            SharedSlotEventHandler eventHandler,
            bool once)
        {
            // The handler argument becomes the shared communicator callback, and once is sent as a
            // bool argument.
            NativeExecuteFunction("subscribeToEvent", containerId, topic, @event, eventHandler, once);
        }

        public void SubscribeToEventAsync(string containerId, string topic, string @event,
            SharedSlotEventHandler eventHandler, bool once)
        {
            NativeExecuteFunction("subscribeToEventAsync", containerId, topic, @event, eventHandler, once);
        }

        public void SubscribeToCustomEvent(string containerId, string topic, string @event,
            SharedSlotEventHandler eventHandler,
            string customPayload)
        {
            // Same shape as SubscribeToEvent, except that the fifth argument is a string payload
            // instead of the once flag.
            NativeExecuteFunction("subscribeToCustomEvent", containerId, topic, @event, eventHandler, customPayload);
        }

        public void ResolvePromise(int promiseId, string jsonResult)
        {
            // promiseId is an int, so it reaches the script as a number converted through double.
            NativeExecuteFunction("resolvePromise", promiseId, jsonResult);
        }

        public void OnScreenTouchUp(float screenLocationX, float screenLocationY)
        {
            SharedSdkWrapper.NativeTouchEnd(screenLocationX, screenLocationY);
        }

        public void OnScreenTouchDown(float screenLocationX, float screenLocationY)
        {
            SharedSdkWrapper.NativeTouchBegin(screenLocationX, screenLocationY);
        }

        public void OnScreenTouchMove(float screenLocationX, float screenLocationY)
        {
            SharedSdkWrapper.NativeTouchMove(screenLocationX, screenLocationY);
        }

        public void OnScreenSizeUpdated(int width, int height)
        {
        }

        /// <summary>
        /// Disposal only pauses the native side. Destroying the native app is a separate call,
        /// NativeDestroyApp.
        /// </summary>
        public void Dispose()
        {
            SharedSdkWrapper.NativeOnPause();
        }
    }
}
