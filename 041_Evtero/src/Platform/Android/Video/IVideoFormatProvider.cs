namespace Evtero.Platform.Android.Video {
    /// <summary>
    /// Gives the video format of a media source's stream; VideoFormatProvider.Default gives none.
    /// </summary>
    public interface IVideoFormatProvider {
    }
}
