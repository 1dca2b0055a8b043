// Stand-in for the small types of an app's lifecycle on the host: memory trim levels (this host
// never runs low), persistable bundles, dialog callbacks, the process (its id is this process's)
// and the reasons of past process exits (the host keeps none).
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Content
{
    public enum TrimMemory
    {
        Complete = 80,
        Moderate = 60,
        Background = 40,
        UiHidden = 20,
        RunningCritical = 15,
        RunningLow = 10,
        RunningModerate = 5,
    }

    [Register("android/content/DialogInterface", DoNotGenerateAcw = true)]
    public interface IDialogInterface : IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    [Register("android/content/DialogInterface$OnCancelListener", DoNotGenerateAcw = true)]
    public interface IDialogInterfaceOnCancelListener : IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    [Register("android/content/DialogInterface$OnClickListener", DoNotGenerateAcw = true)]
    public interface IDialogInterfaceOnClickListener : IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }
}

namespace Android.OS
{
    [Register("android/os/PersistableBundle", DoNotGenerateAcw = true)]
    public sealed class PersistableBundle : Java.Lang.Object
    {
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        public static void KillProcess(int pid) => System.Diagnostics.Process.GetProcessById(pid).Kill();
    }
}

namespace Android.App
{
    [Register("android/app/ApplicationExitInfo", DoNotGenerateAcw = true)]
    public sealed class ApplicationExitInfo : Java.Lang.Object
    {
        public const int ReasonSignaled = 2;
        public const int ReasonNativeCrash = 5;

        public int Pid { get; set; }
        public string ProcessName { get; set; }
        public int Reason { get; set; }
        public long Timestamp { get; set; }
    }

    public partial class ActivityManager
    {
        /// <summary>The host keeps no record of the app's past process exits.</summary>
        public IList<ApplicationExitInfo> GetHistoricalProcessExitReasons(string packageName, int pid, int maxNum) => new List<ApplicationExitInfo>();

        /// <summary>The app runs in one process, under its package's name.</summary>
        public IList<RunningAppProcessInfo> RunningAppProcesses => new List<RunningAppProcessInfo>
        {
            new RunningAppProcessInfo { Pid = Android.OS.Process.MyPid(), ProcessName = Application.Context.PackageName }
        };

        [Register("android/app/ActivityManager$RunningAppProcessInfo", DoNotGenerateAcw = true)]
        public sealed class RunningAppProcessInfo : Java.Lang.Object
        {
            public int Pid { get; set; }
            public string ProcessName { get; set; }
        }
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>The Android runtime's HTTP handler: on this host it is .NET's.</summary>
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler
    {
    }
}
