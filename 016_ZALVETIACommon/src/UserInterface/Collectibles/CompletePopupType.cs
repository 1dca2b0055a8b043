/*
 * Complete popup kinds; SetComplete is 0 and AlbumComplete is 1.
 */
namespace ZALVETIA.Common.UserInterface.Collectibles
{
	public enum CompletePopupType
	{
        SetComplete,
        AlbumComplete
	}
}
