// Stand-in for Android.Net.Uri, parsed with .NET's Uri where the text is absolute.
using System;
using Android.Runtime;

namespace Android.Net
{
    [Register("android/net/Uri", DoNotGenerateAcw = true)]
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;
        readonly System.Uri parsed;

        Uri(string text)
        {
            this.text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out parsed);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => parsed?.Scheme;
        public string Host => parsed?.Host;
        /// <summary>
        /// Path and query come back percent-encoded, unlike Android's getPath and getQuery, which
        /// decode them.
        /// </summary>
        public string Path => parsed != null ? parsed.AbsolutePath : text.Split('?', '#')[0];
        public string Query => parsed != null && parsed.Query.Length > 0 ? parsed.Query.Substring(1) : null;
        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri other && other.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}
