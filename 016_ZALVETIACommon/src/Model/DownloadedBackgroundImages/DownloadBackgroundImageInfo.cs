namespace ZALVETIA.Common.Model.DownloadedBackgroundImages
{
    /// <summary>
    /// The kinds of background image that are downloaded for the screens.
    /// </summary>
    public enum DownloadBackgroundImageType
    {
    }

    /// <summary>
    /// A downloaded background image as the server names it, checked on each update.
    /// </summary>
    public class DownloadBackgroundImageInfo
    {
    }
}
