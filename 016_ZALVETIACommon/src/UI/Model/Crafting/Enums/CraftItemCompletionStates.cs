/*
 * Four implicit states, 0 to 3, with Default first and so the zero value.
 */
namespace ZALVETIA.Common.UI.Model.Crafting.Enums {
	public enum CraftItemCompletionStates {
		
		Default,
		
		
		Ready,
		
		
		AlreadyCrafted,
		
		
		CraftedAndReady
	}
}
