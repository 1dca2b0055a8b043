/*
 * Stores strings in a private SharedPreferences file, passing each non-null value through
 * CryptoService.Encrypt before writing and CryptoService.Decrypt after reading. Each set, removal
 * or clear is committed and then reported to the Android BackupManager so the backup service can
 * schedule a backup.
 */
using Android.App.Backup;
using Android.Content;

namespace SecureStorage.Android
{
    public class SharedPreferencesSecureStorage : ISecureStorage
    {
        readonly ISharedPreferences _preferences;
        readonly BackupManager _backupManager;

        public SharedPreferencesSecureStorage(global::Android.Content.Context context, string preferencesName = null)
        {
            // With no name given, the file name is built from the app's package name plus a fixed
            // suffix.
            if (preferencesName == null) {
                preferencesName = context.PackageName + ".TelraniaSecureStorage";
            }
            _preferences = context.GetSharedPreferences(preferencesName, FileCreationMode.Private);
            _backupManager = new BackupManager(context);
        }

        public string Get(string key)
        {
            // A missing key yields null, which is returned without attempting decryption.
            string encryptedText = _preferences.GetString(key, null);
            return encryptedText == null
                ? null
                : CryptoService.Decrypt(encryptedText);
        }

        public void Set(string key, string value)
        {
            // A null value stays null, and putting null through the editor removes the key.
            string encryptedText = value == null
                ? null
                : CryptoService.Encrypt(value);

            ISharedPreferencesEditor editor = _preferences.Edit();
            editor.PutString(key, encryptedText);
            // Commit writes synchronously, so the data is on disk before the backup service is
            // notified.
            editor.Commit();
            _backupManager.DataChanged();
        }

        public void Remove(string key)
        {
            ISharedPreferencesEditor editor = _preferences.Edit();
            editor.Remove(key);
            editor.Commit();
            _backupManager.DataChanged();
        }

        public void Clear()
        {
            ISharedPreferencesEditor editor = _preferences.Edit();
            editor.Clear();
            editor.Commit();
            _backupManager.DataChanged();
        }
    }
}
