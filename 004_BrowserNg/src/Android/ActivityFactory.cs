/*
 * Starts an activity of type T and gives the caller the created instance once that activity
 * reports back. Create stores a fresh GUID request id in the intent extras and parks a
 * TaskCompletionSource under that id in a static dictionary. The launched activity must call
 * CompleteCreation with itself, which reads the id back from its intent, removes the pending entry
 * and resolves the awaiting task. Activities without an id, or with an id that is no longer
 * pending, are only logged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using XLog;

namespace Browser.Ng.Android
{
    internal static class ActivityFactory
    {
        private const string CreateRequestIdKey = "RequestId";
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(ActivityFactory));
        /// <summary>
        /// Pending requests keyed by request id; only CompleteCreation removes an entry and
        /// completes its task, so a caller keeps waiting until the started activity reports back.
        /// </summary>
        private static readonly Dictionary<string, TaskCompletionSource<Activity>> TaskCompletionSources = new Dictionary<string, TaskCompletionSource<Activity>>();

        internal static async Task<T> Create<T>(Context context) where T : Activity
        {
            var taskCompletionSource = new TaskCompletionSource<Activity>();
            var requestId = Guid.NewGuid().ToString();
            Log.Info($"Request to create activity {typeof(T).Name} with RequestId = {requestId}");
            var intent = new Intent(context, typeof(T)).AddFlags(ActivityFlags.NewTask);
            intent.PutExtra(CreateRequestIdKey, requestId);
            // Registered before StartActivity so the entry already exists when the new activity
            // calls CompleteCreation.
            TaskCompletionSources.Add(requestId, taskCompletionSource);
            context.StartActivity(intent);
            return (T) await taskCompletionSource.Task;
        }

        internal static void CompleteCreation(Activity activity)
        {
            var requestId = activity.Intent?.GetStringExtra(CreateRequestIdKey);
            if (requestId == null)
            {
                Log.Error("Activity was created without explicit request. RequestId is null");    
                return;
            }
            // Remove with an out value looks up and deletes in one step, so a second activity
            // carrying the same id is reported as unknown instead of completing the task again.
            if (!TaskCompletionSources.Remove(requestId, out var taskCompletionSource))
            {
                Log.Error("Activity was created without explicit request. No request found with RequestId = " + requestId);    
                return;
            }
            if (!taskCompletionSource.TrySetResult(activity))
            {
                Log.Error("Request to create activity was already completed with RequestId = " + requestId);    
                return;
            }
            Log.Info("Completing request to create activity with RequestId = " + requestId);
        }
    }
}
