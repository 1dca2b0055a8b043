// Stand-in for the Firebase Cloud Messaging binding: the default app that the application
// initializes, and the messaging client's token. No Firebase server is reachable, so the token's
// task fails, as the device's does offline.
using Android.Content;
using Android.Runtime;

namespace Firebase
{
    [Register("com/google/firebase/FirebaseApp", DoNotGenerateAcw = true)]
    public sealed class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp Instance { get; private set; }

        public static FirebaseApp InitializeApp(Context context) => Instance ??= new FirebaseApp();
    }
}

namespace Firebase.Messaging
{
    [Register("com/google/firebase/messaging/FirebaseMessaging", DoNotGenerateAcw = true)]
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance =>
            FirebaseApp.Instance != null ? instance : throw new Java.Lang.IllegalStateException("Default FirebaseApp is not initialized in this process.");

        static readonly FirebaseMessaging instance = new FirebaseMessaging();

        public Android.Gms.Tasks.Task GetToken() =>
            Android.Gms.Tasks.Task.Failed(new Java.IO.IOException("SERVICE_NOT_AVAILABLE"));
    }
}

namespace Android.Gms.Tasks
{
    [Register("com/google/android/gms/tasks/Task", DoNotGenerateAcw = true)]
    public class Task : Java.Lang.Object
    {
        Java.Lang.Object result;
        Java.Lang.Exception exception;

        internal static Task Failed(Java.Lang.Exception exception) => new Task { exception = exception };

        public bool IsSuccessful => exception == null;

        public Java.Lang.Exception Exception => exception;

        /// <summary>The task's result; a failed task throws its exception, wrapped.</summary>
        public Java.Lang.Object Result => exception == null ? result : throw new RuntimeExecutionException(exception);
    }

    public class RuntimeExecutionException : Java.Lang.RuntimeException
    {
        public RuntimeExecutionException(Java.Lang.Throwable cause) : base(cause) { }
    }
}
