// Stand-in for Android.Content.Intent: an action, data URI, categories, the activity class it
// names and its extras. Only an intent naming an activity class can be started on this host.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 268435456,
        ClearTop = 67108864,
        SingleTop = 536870912,
    }

    [Register("android/content/Intent", DoNotGenerateAcw = true)]
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        /// <summary>
        /// A category added twice is kept twice in this list, and Categories is empty rather than
        /// null when none were added, whereas Android keeps categories in a set and gives null for
        /// none.
        /// </summary>
        readonly List<string> categories = new List<string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras { get; private set; }
        public ICollection<string> Categories => categories;
        internal Type ComponentType { get; private set; }
        internal string ClassName { get; private set; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public bool HasCategory(string category) => categories.Contains(category);

        /// <summary>Names the component by its class name, as the manifest names it.</summary>
        public Intent SetClassName(Context packageContext, string className)
        {
            ClassName = className;
            ComponentType = Android.App.ActivityThread.FindType(className);
            return this;
        }
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        /// <summary>
        /// SetType and SetData each keep the other's value here, whereas Android's setType clears
        /// the data and setData clears the type.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        Intent Put(Action<Bundle> put) { put(Extras ??= new Bundle()); return this; }
        public Intent PutExtra(string name, string value) => Put(b => b.PutString(name, value));
        public Intent PutExtra(string name, int value) => Put(b => b.PutInt(name, value));
        public Intent PutExtra(string name, long value) => Put(b => b.PutLong(name, value));
        public Intent PutExtra(string name, bool value) => Put(b => b.PutBoolean(name, value));
        public Intent PutExtras(Bundle extras) => Put(b => b.PutAll(extras));

        public string GetStringExtra(string name) => Extras?.GetString(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Chosen = target;
            return chooser;
        }

        internal Intent Chosen { get; private set; }
    }
}
