/*
 * Declares a chest tooltip with write-only name and count setters, star methods numbered one to
 * five, and tooltip show and hide states.
 */
namespace ZALVETIA.Common.UserInterface.Collectibles.DuplicatePage
{
	public interface ICollectiblesChestTooltipUiControl
	{
		string ChestName { set; }
		int TotalCount { set; }
		int Count { set; }
		
		void Stars_1Stars();
		void Stars_2Stars();
		void Stars_3Stars();
		void Stars_4Stars();
		void Stars_5Stars();
		void TooltipStatesContainer_TooltipShow();
		void TooltipStatesContainer_TooltipHide();
		
	}
}
