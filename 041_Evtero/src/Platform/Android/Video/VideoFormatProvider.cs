/*
 * Shared, memberless default IVideoFormatProvider, exposed through the static Default field.
 */
namespace Evtero.Platform.Android.Video {
    public class VideoFormatProvider : IVideoFormatProvider {
        protected VideoFormatProvider() { }

        public static IVideoFormatProvider Default = new VideoFormatProvider();
    }
}
