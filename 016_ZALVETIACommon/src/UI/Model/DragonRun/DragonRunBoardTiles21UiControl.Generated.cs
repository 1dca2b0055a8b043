/*
 * Binds the twenty-one-spot board layout from its scene resource to a board control that shares
 * its base with the other board sizes. InitializeComponents fills one field per node id, "spot_0"
 * through "spot_20", and only then calls the base version. OnInitialize runs the base step first,
 * appends the fields to the inherited Spots list and finishes with SetSpotDrawOrder. OnInitialize
 * reads these fields, so they must already hold the looked-up nodes when it runs, or Spots would
 * collect null entries.
 */
namespace ZALVETIA.Common.UI.Model.DragonRun
{
	using Evtero.Fsm;
	using Evtero.Scene.V3;
	using Evtero.Utils;
	using Slots.Common;
	using Slots.Common.Scene.Resources;
	using Slots.Common.Screen;
	[SceneResource("DragonRun/Boards/boardSpots_21.object")]
	public class DragonRunBoardTiles21UiControl : DragonRunBoardTilesUiControlBase
	{
		protected ControlNode _spot_0;
		protected ControlNode _spot_1;
		protected ControlNode _spot_2;
		protected ControlNode _spot_3;
		protected ControlNode _spot_4;
		protected ControlNode _spot_5;
		protected ControlNode _spot_6;
		protected ControlNode _spot_7;
		protected ControlNode _spot_8;
		protected ControlNode _spot_9;
		protected ControlNode _spot_10;
		protected ControlNode _spot_11;
		protected ControlNode _spot_12;
		protected ControlNode _spot_13;
		protected ControlNode _spot_14;
		protected ControlNode _spot_15;
		protected ControlNode _spot_16;
		protected ControlNode _spot_17;
		protected ControlNode _spot_18;
		protected ControlNode _spot_19;
		protected ControlNode _spot_20;
		
		
		
		public DragonRunBoardTiles21UiControl(AbstractNode rootNode)
			: base(rootNode)
		{
		}
		protected override void OnInitialize()
		{
			base.OnInitialize();
			// Appended in numeric order so a spot's list index equals the number in its id; for
			// instance, spot_20 is the twenty-first add and lands at index 20.
			Spots.Add(_spot_0);
			Spots.Add(_spot_1);
			Spots.Add(_spot_2);
			Spots.Add(_spot_3);
			Spots.Add(_spot_4);
			Spots.Add(_spot_5);
			Spots.Add(_spot_6);
			Spots.Add(_spot_7);
			Spots.Add(_spot_8);
			Spots.Add(_spot_9);
			Spots.Add(_spot_10);
			Spots.Add(_spot_11);
			Spots.Add(_spot_12);
			Spots.Add(_spot_13);
			Spots.Add(_spot_14);
			Spots.Add(_spot_15);
			Spots.Add(_spot_16);
			Spots.Add(_spot_17);
			Spots.Add(_spot_18);
			Spots.Add(_spot_19);
			Spots.Add(_spot_20);
			
			// Called after the last add, so it works on the complete set of twenty-one spots.
			SetSpotDrawOrder();
		}
		protected override void InitializeComponents()
		{
			// Each id string must match a node name in the board scene; the field then keeps that
			// node for OnInitialize.
			_spot_0 = _sceneObject.FindById<ControlNode>("spot_0");
			_spot_1 = _sceneObject.FindById<ControlNode>("spot_1");
			_spot_2 = _sceneObject.FindById<ControlNode>("spot_2");
			_spot_3 = _sceneObject.FindById<ControlNode>("spot_3");
			_spot_4 = _sceneObject.FindById<ControlNode>("spot_4");
			_spot_5 = _sceneObject.FindById<ControlNode>("spot_5");
			_spot_6 = _sceneObject.FindById<ControlNode>("spot_6");
			_spot_7 = _sceneObject.FindById<ControlNode>("spot_7");
			_spot_8 = _sceneObject.FindById<ControlNode>("spot_8");
			_spot_9 = _sceneObject.FindById<ControlNode>("spot_9");
			_spot_10 = _sceneObject.FindById<ControlNode>("spot_10");
			_spot_11 = _sceneObject.FindById<ControlNode>("spot_11");
			_spot_12 = _sceneObject.FindById<ControlNode>("spot_12");
			_spot_13 = _sceneObject.FindById<ControlNode>("spot_13");
			_spot_14 = _sceneObject.FindById<ControlNode>("spot_14");
			_spot_15 = _sceneObject.FindById<ControlNode>("spot_15");
			_spot_16 = _sceneObject.FindById<ControlNode>("spot_16");
			_spot_17 = _sceneObject.FindById<ControlNode>("spot_17");
			_spot_18 = _sceneObject.FindById<ControlNode>("spot_18");
			_spot_19 = _sceneObject.FindById<ControlNode>("spot_19");
			_spot_20 = _sceneObject.FindById<ControlNode>("spot_20");
			base.InitializeComponents();
		}
	}
}
