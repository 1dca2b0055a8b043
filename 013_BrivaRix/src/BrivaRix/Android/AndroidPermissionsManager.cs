/*
 * Requests the POST_NOTIFICATIONS runtime permission on API level 33 and above. The trigger is
 * FirstLobbyRunPerSessionEvent from the event aggregator, which the class subscribes to in its
 * constructor and leaves in Dispose. It asks when Android reports that a rationale should be
 * shown. Otherwise it asks only on the first attempt, which is recorded as a false flag keyed by
 * the permission name in a private SharedPreferences file.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using ZALVETIA.Common.Utils;
using Slots.Common;
using Slots.Common.Events;
using System;
using XLog;

namespace BrivaRix.Android
{
    public class AndroidPermissionsManager : IListener<FirstLobbyRunPerSessionEvent>, IDisposable
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("AndroidPermissionsManager");

        private const int _permissionRequestCode = 1;
        private const string _preferencesFileName = "PREFERENCE_ACCESS";

        private readonly Activity _activity;
        private readonly IEventAggregator _eventAggregator;

        public AndroidPermissionsManager(Activity activity, IEventAggregator eventAggregator)
        {
            _activity = activity;
            _eventAggregator = eventAggregator;

            _eventAggregator.AddListener(this);
        }

        public void Handle(FirstLobbyRunPerSessionEvent message)
        {
            TryToShowPermissionsPopup();
        }

        public void TryToShowPermissionsPopup()
        {
            Log.Info("Build version:" + Build.VERSION.SdkInt);
            // Notification permission is only a runtime permission from API 33 on, so nothing
            // happens on older devices.
            if ((int)Build.VERSION.SdkInt >= 33)
            {
                Log.Info("Existing permissions:" + _activity.CheckSelfPermission("android.permission.POST_NOTIFICATIONS"));
                bool shouldShowRequestPermissionBool = _activity.ShouldShowRequestPermissionRationale("android.permission.POST_NOTIFICATIONS");
                Log.Info("ShouldShowRequestPermissionRationale:" + (shouldShowRequestPermissionBool ? "true" : "false"));

                if (shouldShowRequestPermissionBool)
                {
                    ShowPostNotificationsPermissionDialog();
                }
                else if (IsFirstTimeAskingPermission("android.permission.POST_NOTIFICATIONS"))
                {
                    FirstTimeAskingPermission("android.permission.POST_NOTIFICATIONS");
                    ShowPostNotificationsPermissionDialog();
                }
            }
        }

        private void FirstTimeAskingPermission(string permission)
        {
            Log.Info("First time asking permission.");
            // Apply updates the in-memory preferences at once and writes them to disk in the
            // background.
            _activity.GetSharedPreferences(_preferencesFileName, FileCreationMode.Private).Edit().PutBoolean(permission, false).Apply();
        }

        private bool IsFirstTimeAskingPermission(string permission)
        {
            bool isFirstTime = _activity.GetSharedPreferences(_preferencesFileName, FileCreationMode.Private).GetBoolean(permission, true);
            Log.Info("IsFirstTimeAskingPermission:" + isFirstTime);
            return isFirstTime;
        }

        private void ShowPostNotificationsPermissionDialog()
        {
            // The result comes back to the activity's permission-result callback tagged with
            // request code 1.
            _activity.RequestPermissions(new[] { "android.permission.POST_NOTIFICATIONS" }, _permissionRequestCode);
        }

        public void Dispose()
        {
            _eventAggregator.RemoveListener(this);
        }
    }
}
