// Stand-in for Android.OS.Bundle: a map of typed values under string keys.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/Bundle", DoNotGenerateAcw = true)]
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle b) { if (b != null) foreach (var pair in b.values) values[pair.Key] = pair.Value; }

        public int Size() => values.Count;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public ICollection<string> KeySet() => values.Keys;
        public void Remove(string key) => values.Remove(key);
        public Java.Lang.Object Get(string key) => values.TryGetValue(key, out var value) ? ToJava(value) : null;

        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutFloat(string key, float value) => values[key] = value;
        public void PutDouble(string key, double value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutStringArray(string key, string[] value) => values[key] = value;
        public void PutAll(Bundle bundle) { foreach (var pair in bundle.values) values[pair.Key] = pair.Value; }

        T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var value) && value is T t ? t : defaultValue;
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
        public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public double GetDouble(string key, double defaultValue = 0) => Get(key, defaultValue);
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);
        public string[] GetStringArray(string key) => Get<string[]>(key, null);

        static Java.Lang.Object ToJava(object value)
        {
            switch (value) {
                case null: return null;
                case string s: return s;
                case int i: return i;
                case long l: return l;
                case bool b: return b;
                // A float comes back from Get as a double here, unlike Android's Bundle.get, which
                // returns a Float.
                case float f: return (double)f;
                case double d: return d;
                // A string array falls through to here and Get gives null for it, unlike Android's
                // Bundle.get, which returns the array.
                default: return value as Java.Lang.Object;
            }
        }

        public override string ToString() => "Bundle[" + string.Join(", ", values) + "]";
    }
}
