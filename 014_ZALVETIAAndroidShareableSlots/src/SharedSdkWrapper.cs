/*
 * Declares P/Invoke entry points into the native SharedSdk library. They cover app lifecycle,
 * frame update and render, script loading and execution, touch input, and conversion of numbers,
 * bools, strings and callbacks to and from opaque native argument handles. The static constructor
 * loads the library through Java's System.loadLibrary before any member is used. If loading fails
 * it logs and rethrows, and the failure surfaces to the first caller as a type initialization
 * exception.
 */
using System;
using System.Runtime.InteropServices;
using XLog;

namespace ZALVETIA.Android.ShareableSlots;

internal static class SharedSdkWrapper
{
    static readonly Logger Log = LogManager.Default.GetLogger("SharedSdkWrapper");
    /// <summary>
    /// Used both as the DllImport library name and as the name given to LoadLibrary, which maps it
    /// to the platform file name, for example libSharedSdk.so.
    /// </summary>
    private const string DllName = "SharedSdk";

#region DllImports

[DllImport(DllName, EntryPoint = "initPlatformData")]
internal static extern int InitPlatformData(string localPath, string filesPath, string cachePath, string userAgent, string platform,
    int apiLevel, int defaultThreadsCount, int decodersThreadsCount);

[DllImport(DllName, EntryPoint = "nativeInitApp")]
internal static extern int NativeInitApp(IntPtr vm, int jniVersion, IntPtr env, IntPtr sdkContext, IntPtr assetManager);

[DllImport(DllName, EntryPoint = "nativeReloadApp")]
internal static extern void NativeReloadApp(IntPtr env, IntPtr sdkContext);

[DllImport(DllName, EntryPoint = "nativeDestroyApp")]
internal static extern void NativeDestroyApp();

[DllImport(DllName, EntryPoint = "nativeBackPressed")]
internal static extern void NativeBackPressed();

[DllImport(DllName, EntryPoint = "nativeRender")]
internal static extern void NativeRender();

[DllImport(DllName, EntryPoint = "nativeUpdate")]
internal static extern void NativeUpdate(double timeMs);

/// <summary>
/// initialize defaults to false, and the caller in ShareableNativeSdk passes only the script.
/// </summary>
[DllImport(DllName, EntryPoint = "nativeExecuteScript")]
internal static extern bool NativeExecuteScript(string script, bool initialize = false);

/// <summary>
/// SizeParamIndex = 2 tells the marshaler that argsLength, the third parameter, holds the element
/// count of args.
/// </summary>
[DllImport(DllName, EntryPoint = "executeFunction")]
internal static extern bool NativeExecuteFunction(string funcName, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] IntPtr[] args, int argsLength);

[DllImport(DllName, EntryPoint = "nativeLoadScript")]
internal static extern bool NativeLoadScript(string path);

[DllImport(DllName, EntryPoint = "onGameViewCreated")]
internal static extern void OnGameViewCreated(int w, int h);

[DllImport(DllName, EntryPoint = "onGameViewChanged")]
internal static extern void OnGameViewChanged(int w, int h);

[DllImport(DllName, EntryPoint = "nativeSetFps")]
internal static extern void NativeSetFps(int fps);

[DllImport(DllName, EntryPoint = "nativeOnResume")]
internal static extern void NativeOnResume();

[DllImport(DllName, EntryPoint = "nativeOnPause")]
internal static extern void NativeOnPause();

[DllImport(DllName, EntryPoint = "nativeTouchBegin")]
internal static extern void NativeTouchBegin(float x, float y);

[DllImport(DllName, EntryPoint = "nativeTouchEnd")]
internal static extern void NativeTouchEnd(float x, float y);

[DllImport(DllName, EntryPoint = "nativeTouchMove")]
internal static extern void NativeTouchMove(float x, float y);

/// <summary>
/// Returns an opaque handle created by native code. The matching check and read functions below
/// take a handle as a long rather than an IntPtr.
/// </summary>
[DllImport(DllName, EntryPoint = "numberToArgument")]
internal static extern IntPtr NumberToArgument(double value);

[DllImport(DllName, EntryPoint = "isArgumentNumber")]
internal static extern bool IsArgumentNumber(long arg);

[DllImport(DllName, EntryPoint = "argumentToNumber")]
internal static extern double ArgumentToNumber(long arg);

[DllImport(DllName, EntryPoint = "boolToArgument")]
internal static extern IntPtr BoolToArgument(bool value);

[DllImport(DllName, EntryPoint = "isArgumentBool")]
internal static extern bool IsArgumentBool(long arg);

[DllImport(DllName, EntryPoint = "argumentToBool")]
internal static extern bool ArgumentToBool(long arg);

[DllImport(DllName, EntryPoint = "stringToArgument")]
internal static extern IntPtr StringToArgument(string value);

[DllImport(DllName, EntryPoint = "isArgumentString")]
internal static extern bool IsArgumentString(long arg);

[DllImport(DllName, EntryPoint = "argumentToString")]
internal static extern string ArgumentToString(long arg);

/// <summary>
/// The marshaler does not keep the passed delegate alive, so it must stay referenced on the managed
/// side for as long as native code may call it.
/// </summary>
[DllImport(DllName, EntryPoint = "callbackToArgument")]
internal static extern IntPtr CallbackToArgument(Slots.Common.NativeEventHandler value);
#endregion NativeHelpers
    /// <summary>
    /// Runs once, before the first access to any member of this class, so the native library is
    /// loaded before any extern call is bound.
    /// </summary>
    static SharedSdkWrapper()
    {
        Log.Info("SHARED_SDK SharedSdkWrapper ctor");
        InitNativeSdkLibrary();
    }

    private static void InitNativeSdkLibrary()
    {
        try
        {
            Log.Info("SHARED_SDK SharedSdkWrapper InitDll");
            Java.Lang.JavaSystem.LoadLibrary(DllName);
        }
        catch (Exception e)
        {
            // Logs the failure and rethrows with the original stack, leaving the class unusable
            // for the rest of the process.
            Log.Error("InitDll", e);
            throw;
        }
    }
}
