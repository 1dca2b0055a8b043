/*
 * Binds the fifteen-spot board layout from its scene resource to a board control.
 * InitializeComponents looks up each node by its id, "spot_0" to "spot_14", into a field and then
 * hands on to the base. OnInitialize runs the base step first, loads those fields into the
 * inherited Spots list and then calls SetSpotDrawOrder. The list order carries the spot number,
 * not the field order.
 */
namespace ZALVETIA.Common.UI.Model.DragonRun
{
	using Evtero.Fsm;
	using Evtero.Scene.V3;
	using Evtero.Utils;
	using Slots.Common;
	using Slots.Common.Scene.Resources;
	using Slots.Common.Screen;
	[SceneResource("DragonRun/Boards/boardSpots_15.object")]
	public class DragonRunBoardTiles15UiControl : DragonRunBoardTilesUiControlBase
	{
		/// <summary>
		/// Fields are declared and looked up out of numeric order; for example _spot_6 comes before
		/// _spot_4 here, yet neither order affects the order of Spots.
		/// </summary>
		protected ControlNode _spot_1;
		protected ControlNode _spot_0;
		protected ControlNode _spot_2;
		protected ControlNode _spot_3;
		protected ControlNode _spot_6;
		protected ControlNode _spot_5;
		protected ControlNode _spot_4;
		protected ControlNode _spot_8;
		protected ControlNode _spot_9;
		protected ControlNode _spot_7;
		protected ControlNode _spot_13;
		protected ControlNode _spot_12;
		protected ControlNode _spot_11;
		protected ControlNode _spot_10;
		protected ControlNode _spot_14;
		
		
		
		public DragonRunBoardTiles15UiControl(AbstractNode rootNode)
			: base(rootNode)
		{
		}
		protected override void OnInitialize()
		{
			base.OnInitialize();
			// Added strictly by number, so Spots[n] is the node with id spot_n; these fifteen adds
			// fill indices 0 to 14.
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
			
			SetSpotDrawOrder();
		}
		protected override void InitializeComponents()
		{
			_spot_1 = _sceneObject.FindById<ControlNode>("spot_1");
			_spot_0 = _sceneObject.FindById<ControlNode>("spot_0");
			_spot_2 = _sceneObject.FindById<ControlNode>("spot_2");
			_spot_3 = _sceneObject.FindById<ControlNode>("spot_3");
			_spot_6 = _sceneObject.FindById<ControlNode>("spot_6");
			_spot_5 = _sceneObject.FindById<ControlNode>("spot_5");
			_spot_4 = _sceneObject.FindById<ControlNode>("spot_4");
			_spot_8 = _sceneObject.FindById<ControlNode>("spot_8");
			_spot_9 = _sceneObject.FindById<ControlNode>("spot_9");
			_spot_7 = _sceneObject.FindById<ControlNode>("spot_7");
			_spot_13 = _sceneObject.FindById<ControlNode>("spot_13");
			_spot_12 = _sceneObject.FindById<ControlNode>("spot_12");
			_spot_11 = _sceneObject.FindById<ControlNode>("spot_11");
			_spot_10 = _sceneObject.FindById<ControlNode>("spot_10");
			_spot_14 = _sceneObject.FindById<ControlNode>("spot_14");
			base.InitializeComponents();
		}
	}
}
