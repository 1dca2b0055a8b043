/*
 * Immutable event payload whose only data is a tutorial-chest flag, set once in the constructor.
 */
namespace ZALVETIA.Common.UserInterface.Collectibles.Chest
{
	public class CollectiblesChestPopupClosedEvent
	{
		public bool IsTutorialChest { get; }

		public CollectiblesChestPopupClosedEvent(bool isTutorialChest)
		{
			IsTutorialChest = isTutorialChest;
		}
	}
}
