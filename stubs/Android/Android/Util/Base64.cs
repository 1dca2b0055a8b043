// Stand-in for android.util.Base64's encoder: the default form breaks lines at 76 characters and ends with a line break.
using System;
using Android.Runtime;

namespace Android.Util
{
    [Flags]
    public enum Base64Flags
    {
        Default = 0,
    }

    [Register("android/util/Base64", DoNotGenerateAcw = true)]
    public static class Base64
    {
        public static string EncodeToString(byte[] input, [GeneratedEnum] Base64Flags flags)
        {
            var text = Convert.ToBase64String(input);
            var wrapped = new System.Text.StringBuilder();
            for (var i = 0; i < text.Length; i += 76)
                wrapped.Append(text, i, Math.Min(76, text.Length - i)).Append('\n');
            return wrapped.ToString();
        }
    }
}
