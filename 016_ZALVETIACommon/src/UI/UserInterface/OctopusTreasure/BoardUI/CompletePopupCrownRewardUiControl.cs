/*
 * Lays out one crown reward in the board complete popup from the scene object named in its
 * attribute: an icon holder and a bitmap text showing the count.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI
{
	[DynamicSceneResource("{SetInStone}/BoardCompletePopup/crownItemHolder.object")]
	public class CompletePopupCrownRewardUiControl : Slots.Common.Screen.LayoutElementUiControl
	{
		protected ControlNode _crownItemHolder;
		protected BitmapTextNode _crownValueTxt;

		public CompletePopupCrownRewardUiControl(BoundsLayoutElementNode node) : base(node)
		{
		}

		public void AttachIcon(AbstractNode icon)
		{
			_crownItemHolder.AddChild(icon);
		}

		public void SetAmount(int amount)
		{
			// The number is written with plain ToString, so 25 shows as "25".
			_crownValueTxt.TextLineRenderer.Text = amount.ToString();
		}

		protected override void InitializeComponents()
		{
			// Both nodes are looked up here, so AttachIcon and SetAmount work only after
			// InitializeComponents has run.
			_crownItemHolder = _sceneObject.FindById<ControlNode>("crownItemHolder");
			_crownValueTxt = _sceneObject.FindById<BitmapTextNode>("crownValueTxt");

			base.InitializeComponents();
		}
	}
}
