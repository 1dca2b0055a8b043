/*
 * Holds the crafting default type id, 1, and a cap of five items per box page.
 */
namespace ZALVETIA.Common.UI.Model.Crafting {
	public static class CraftingConstants {
		
		public const int DefaultTypeId = 1;
		
		
		public const int MaxItemsOnBoxPage = 5;
		
	}
}
