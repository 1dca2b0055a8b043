/*
 * Checks that SharedPreferencesSecureStorage stores values in the named SharedPreferences file in
 * a form other than the plain text, and reads them back, including through a second instance on
 * the same file. It also checks that removed, null-set and cleared keys read as missing. Each test
 * uses its own file name so their keys don't mix.
 */
using Android.App;
using Android.Content;
using SecureStorage.Android;

namespace Android.Tests
{
    public class SecureStorageTests
    {
        [Fact]
        public void KeepsValueEncryptedInSharedPreferencesAndReadsItBack()
        {
            var storage = new SharedPreferencesSecureStorage(Application.Context, "secure-keep");
            storage.Set("token", "s3cret");

            Assert.Equal("s3cret", storage.Get("token"));
            // Reading the raw preference shows what is on disk: present, but not equal to the
            // plain value.
            var stored = Application.Context.GetSharedPreferences("secure-keep", FileCreationMode.Private).GetString("token", null);
            Assert.NotNull(stored);
            Assert.NotEqual("s3cret", stored);
            Assert.Equal("s3cret", new SharedPreferencesSecureStorage(Application.Context, "secure-keep").Get("token"));
        }

        [Fact]
        public void RemovedClearedAndNullValuesReadAsMissing()
        {
            var storage = new SharedPreferencesSecureStorage(Application.Context, "secure-remove");
            storage.Set("a", "1");
            storage.Set("b", "2");
            storage.Set("c", "3");

            storage.Remove("a");
            // Setting null acts like Remove: the key reads back as null.
            storage.Set("b", null);
            Assert.Null(storage.Get("a"));
            Assert.Null(storage.Get("b"));
            Assert.Equal("3", storage.Get("c"));

            storage.Clear();
            Assert.Null(storage.Get("c"));
        }
    }
}
