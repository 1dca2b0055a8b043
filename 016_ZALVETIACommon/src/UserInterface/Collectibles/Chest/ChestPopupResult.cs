/*
 * Holds a chest popup's outcome as plain settable values: next and skip click counts, an album
 * flag and a tutorial flag.
 */
namespace ZALVETIA.Common.UserInterface.Collectibles.Chest
{
	public class ChestPopupResult
	{
		public int NextButtonClickCount { get; set; }
		public int SkipButtonClickCount { get; set; }
		public bool NeedOpenAlbum { get; set; }
		public bool IsTutorialChest { get; set; }
	}
}
