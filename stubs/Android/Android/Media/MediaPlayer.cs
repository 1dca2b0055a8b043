// Stand-in for Android.Media's MediaPlayer and its listeners as the bindings name them, and
// Android.Widget's VideoView.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Media
{
    public enum MediaError
    {
        Unknown = 1,
        ServerDied = 100,
    }

    /// <summary>
    /// Only the listener interfaces are here; none of Android's playback members exist in this
    /// stub.
    /// </summary>
    [Register("android/media/MediaPlayer", DoNotGenerateAcw = true)]
    public class MediaPlayer : Java.Lang.Object
    {
        [Register("android/media/MediaPlayer$OnErrorListener", DoNotGenerateAcw = true)]
        public interface IOnErrorListener : IJavaObject
        {
            bool OnError(MediaPlayer mp, [GeneratedEnum] MediaError what, int extra);
        }

        [Register("android/media/MediaPlayer$OnPreparedListener", DoNotGenerateAcw = true)]
        public interface IOnPreparedListener : IJavaObject
        {
            void OnPrepared(MediaPlayer mp);
        }
    }
}

namespace Android.Widget
{
    [Register("android/widget/VideoView", DoNotGenerateAcw = true)]
    public class VideoView : Android.Views.View
    {
        public VideoView(Context context) : base(context) { }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = false)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
