/*
 * Receives Android StrictMode VM and thread violations and turns each one into a
 * MonitoringStrictMode event on the event stream. Reporting runs on a thread-pool task. Events
 * produced before Initialize supplies the stream are kept in a static list, then written and
 * cleared when Initialize runs. Thread violations carry a managed stack trace captured in the
 * callback and trimmed to start past the executor and runtime frames; VM violations carry none.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Android.OS;
using Android.OS.Strictmode;
using Java.Util.Concurrent;
using EventStreaming;
using XLog;
using Exception = System.Exception;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
namespace ZALVETIA.Android.Common
{
    internal sealed class StrictModeViolationListener : Java.Lang.Object, StrictMode.IOnVmViolationListener,
        StrictMode.IOnThreadViolationListener
    {
        private static readonly XLog.Logger Log = LogManager.Default
            .GetLogger<StrictModeViolationListener>();
        public static IEventStream EventStream;
        /// <summary>
        /// Holds events raised before Initialize; Initialize writes them in order and then empties
        /// the list.
        /// </summary>
        public static List<ESEventBase> _cachedEvents = new();
                 
        public static void Initialize(IEventStream eventStream)
        {
            Log.Info($"Initialized, cached events: {_cachedEvents.Count}");
            EventStream = eventStream;
            _cachedEvents.ForEach(EventStream.Write);
            _cachedEvents.Clear();
        }

        public void OnVmViolation(Violation violation)
        {
            // Violation stack trace is not informative for the developers as it doesn't include data on the source
            // of where the violation is generated, so it is omitted.
            HandleViolation("vm", violation, null);
        }

        public void OnThreadViolation(Violation violation)
        {
            // Monitor thread exception for detailed StrictMode monitoring.
            HandleViolation("thread", violation, new StackTrace());
        }

        /// <summary>
        /// Being async void lets the StrictMode callback return at once. Nothing awaits this
        /// method, so this catch is the only place a failure in cleanup or reporting is observed.
        /// </summary>
        private static async void HandleViolation(string type, Violation violation, StackTrace stackTrace)
        {
            try
            {
                await Task.Run(() => ReportViolation(type, violation, CleanupStackTrace(stackTrace)));
            }
            catch (Exception ex)
            {
                Log.Error("Failed to handle StrictMode violation", ex);
            }
        }

        private static void ReportViolation(string type, Violation violation, string stackTrace)
        {
            Log.Warn("StrictMode violation", violation);
            // violation.Class?.SimpleName gives the Java class name of the violation, or null if
            // Class is null.
            var evt = EsEvents.MonitoringStrictMode(type, violation.Class?.SimpleName, violation.ToString(),
                stackTrace);
            if (EventStream == null)
            {
                _cachedEvents.Add(evt);
                return;
            }

            EventStream.Write(evt);
        }

        private static string CleanupStackTrace(StackTrace stackTrace)
        {
            if (stackTrace == null) return null;

            var i = 0;

            // Strip out the frames of the executor part up to the runnable, as that code will be removed
            // once the listener is triggered asynchronously
            for (; i < stackTrace.GetFrames().Length; i++)
                if (IsExecutorFrame(stackTrace.GetFrame(i)))
                    break;
            for (; i < stackTrace.GetFrames().Length; i++)
                if (!IsExecutorFrame(stackTrace.GetFrame(i)))
                    break;

            // Strip out bottom frame of the runtime
            for (; i < stackTrace.GetFrames().Length && IsRuntimeFrame(stackTrace.GetFrame(i)); i++)
                ;

            if (i >= stackTrace.GetFrames().Length) return null;

            var trace = stackTrace.ToString();
            // Relies on StackTrace.ToString printing one line per frame, so frame index i
            // corresponds to text line i.
            var lineIndex = GetLineStartIndex(trace, i);
            if (lineIndex == -1) return null;

            return trace.Substring(lineIndex);
        }

        private static bool IsExecutorFrame(System.Diagnostics.StackFrame frame)
        {
            // Treats a frame as an executor frame when its declaring type implements Java's
            // IExecutor.
            return typeof(IExecutor).IsAssignableFrom(frame.GetMethod().DeclaringType);
        }

        private static bool IsRuntimeFrame(System.Diagnostics.StackFrame frame)
        {
            // Android.Runtime and Java.Interop namespaces indicate runtime frames
            var ns = frame.GetMethod().DeclaringType.Namespace;
            return "Android.Runtime".Equals(ns, System.StringComparison.Ordinal) ||
                   "Java.Interop".Equals(ns, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns the index just after the lineIndex-th newline. For "a\nb\nc" with lineIndex 2
        /// the result is 4, the start of "c". If the text runs out of newlines, or the line would
        /// start at the very end, it returns -1.
        /// </summary>
        private static int GetLineStartIndex(string text, int lineIndex)
        {
            var i = 0;
            while (i < text.Length && lineIndex > 0)
            {
                if (text[i] == '\n') lineIndex--;
                i++;
            }

            if (i >= text.Length) return -1;

            return i;
        }
    }
}
