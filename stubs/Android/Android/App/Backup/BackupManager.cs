// Stand-in for Android.App.Backup.BackupManager. The stand-in host has no backup transport, so a
// change notice has nowhere to go.
using Android.Content;
using Android.Runtime;

namespace Android.App.Backup
{
    [Register("android/app/backup/BackupManager", DoNotGenerateAcw = true)]
    public class BackupManager : Java.Lang.Object
    {
        public BackupManager(Context context) { }
        public void DataChanged() { }
    }
}
