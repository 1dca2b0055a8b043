using Slots.Common.Images;

namespace ZALVETIA.Common.Model.Challenges
{
    /// <summary>
    /// Where the challenges' images (mission icons, badges) are found, and the helper that loads them.
    /// </summary>
    public interface IChallengesImageManager
    {
        /// <summary>
        /// The full address of an image the server names by its relative path.
        /// </summary>
        string GetFullImagePath(string relativePath);

        LoadImageHelper GetLoadImageHelper();
    }
}
