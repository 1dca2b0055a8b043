/*
 * Wraps Firebase Cloud Messaging in a lazily created single instance. Register initializes the
 * Firebase app for a context, and GetToken then fetches the messaging token synchronously,
 * returning an empty string on failure.
 */
using System;
using Android.Content;
using Firebase.Messaging;
using XLog;

namespace ZALVETIA.Android.Common.Notifications.Remote;

public class FirebaseCloudMessaging
{
    private static readonly Logger Log = LogManager.Default.GetLogger("FirebaseCloudMessaging");
    private const string FirebaseScope = "FCM";
    private static FirebaseCloudMessaging _instance;

    private FirebaseCloudMessaging()
    {
    }

    public static FirebaseCloudMessaging Instance
    {
        get
        {
            if (_instance == null) _instance = new FirebaseCloudMessaging();
            return _instance;
        }
    }

    public void Register(Context context)
    {
        Log.Info($"{nameof(Register)} with context {context.GetHashCode()}");
        Firebase.FirebaseApp.InitializeApp(context);
    }

    public string GetToken(string senderId)
    {
        Log.Info(nameof(GetToken));
        try
        {
            // Reading Result blocks the calling thread until the token task finishes, and any
            // failure from that task is caught below.
            return FirebaseMessaging.Instance.GetToken().Result.ToString();
        }
        catch (Exception e)
        {
            Log.Error("Failed to fetch Firebase token", e);
            // Callers get an empty string instead of an exception, so they must check for it.
            return string.Empty;
        }
    }
}
