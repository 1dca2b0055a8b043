/*
 * Declares a manager that checks, clears and hands out downloaded background images keyed by image
 * type.
 */
using Evtero.Components;

namespace ZALVETIA.Common.Model.DownloadedBackgroundImages
{
    /// <summary>
    /// T is covariant, so a manager of a derived GameComponent can stand in for one of its base.
    /// </summary>
    public interface IDownloadBackgroundImagesManager<out T> where T : GameComponent
    {
        #region Public functionality

        void VerifyImageOnUpdate(DownloadBackgroundImageInfo info);

        void Clear(DownloadBackgroundImageType downloadBackgroundImageType);

        T GetImage(DownloadBackgroundImageType downloadBackgroundImageType);

        bool IsImageAvailable(DownloadBackgroundImageType downloadBackgroundImageType);

        #endregion
    }
}
