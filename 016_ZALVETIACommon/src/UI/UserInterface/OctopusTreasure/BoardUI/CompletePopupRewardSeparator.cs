/*
 * Draws the plus sign between rewards in the board complete popup, loaded from the scene object in
 * its attribute and marked NotUniquePerMoment with 6.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI
{
	[NotUniquePerMoment(6)]
	[DynamicSceneResource("{SetInStone}/BoardCompletePopup/plus.object")]
	public class CompletePopupRewardSeparator : Slots.Common.Screen.LayoutElementUiControl
	{
		public CompletePopupRewardSeparator(BoundsLayoutElementNode node) : base(node)
		{
		}

		/// <summary>
		/// There are no child nodes to look up, so this only defers to the base.
		/// </summary>
		protected override void InitializeComponents()
		{
			base.InitializeComponents();
		}
	}
}
