/*
 * Wraps a board background scene by looking up its nodes with ids dragonHolder and
 * boardSpotsHolder and exposing them as container properties, with the spots holder published as
 * TilesHolder. Both properties only read the fields, so they return the looked-up nodes only once
 * InitializeComponents has run.
 */
using ZALVETIA.Common.UI.Model.DragonRun.Tiles;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Utils;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.Model.DragonRun
{
	[DynamicSceneResource("DragonRun/Boards/background_{1}.object")]
	public class DragonRunBoardUiControl : UiControl
	{
		protected ControlNode _dragonHolder;
		protected ControlNode _boardSpotsHolder;

		public ContainerNode TilesHolder => _boardSpotsHolder;
		public ContainerNode DragonHolder => _dragonHolder;

		public DragonRunBoardUiControl(AbstractNode rootNode) : base(rootNode)
		{
		}

		protected override void InitializeComponents()
		{
			_dragonHolder = _sceneObject.FindById<ControlNode>("dragonHolder");
			_boardSpotsHolder = _sceneObject.FindById<ControlNode>("boardSpotsHolder");
			base.InitializeComponents();
		}
	}
}
