/*
 * Binds a 39-spot board scene to the shared board base. InitializeComponents looks up the scene
 * nodes with ids spot_0 through spot_38 into matching fields. OnInitialize then appends those
 * fields to the base Spots list in ascending order and sets each one's draw order. Because the
 * list is filled by position, Spots[i] and the base indexer's key i both refer to the node with id
 * spot_i. OnInitialize reads the fields, so InitializeComponents must have run first; otherwise
 * every entry added would be null.
 */
using ZALVETIA.Common.UI.Model.DragonRun.Tiles;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.Model.DragonRun
{
	/// <summary>
	/// The attribute names the board object file whose nodes the id lookups below expect to find,
	/// so that file must contain all 39 spot ids.
	/// </summary>
	[SceneResource("DragonRun/Boards/boardSpots_39.object", SceneAspect.Full)]
	public class DragonRunBoardTiles39UiControl : DragonRunBoardTilesUiControlBase
	{
		/// <summary>
		/// There is one field per board position, numbered from 0. Each holds the node found under
		/// the same-numbered id and is later placed at that index in Spots.
		/// </summary>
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
		protected ControlNode _spot_21;
		protected ControlNode _spot_22;
		protected ControlNode _spot_23;
		protected ControlNode _spot_24;
		protected ControlNode _spot_25;
		protected ControlNode _spot_26;
		protected ControlNode _spot_27;
		protected ControlNode _spot_28;
		protected ControlNode _spot_29;
		protected ControlNode _spot_30;
		protected ControlNode _spot_31;
		protected ControlNode _spot_32;
		protected ControlNode _spot_33;
		protected ControlNode _spot_34;
		protected ControlNode _spot_35;
		protected ControlNode _spot_36;
		protected ControlNode _spot_37;
		protected ControlNode _spot_38;

		/// <summary>
		/// Passes the root node straight to the base; all node lookup happens later in
		/// InitializeComponents.
		/// </summary>
		public DragonRunBoardTiles39UiControl(AbstractNode rootNode) : base(rootNode)
		{
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

			// Appending in numeric order keeps each list index equal to its spot number;
			// reordering these lines would make board index i point at a different spot.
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
			Spots.Add(_spot_21);
			Spots.Add(_spot_22);
			Spots.Add(_spot_23);
			Spots.Add(_spot_24);
			Spots.Add(_spot_25);
			Spots.Add(_spot_26);
			Spots.Add(_spot_27);
			Spots.Add(_spot_28);
			Spots.Add(_spot_29);
			Spots.Add(_spot_30);
			Spots.Add(_spot_31);
			Spots.Add(_spot_32);
			Spots.Add(_spot_33);
			Spots.Add(_spot_34);
			Spots.Add(_spot_35);
			Spots.Add(_spot_36);
			Spots.Add(_spot_37);
			Spots.Add(_spot_38);

			// This runs only after all 39 appends, so every spot gets draw order 1; calling it
			// earlier would leave the spots added afterwards untouched.
			SetSpotDrawOrder();
		}

		protected override void InitializeComponents()
		{
			// Each id string must match a node id in the board object file and is the same as the
			// field name without its leading underscore.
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
			_spot_21 = _sceneObject.FindById<ControlNode>("spot_21");
			_spot_22 = _sceneObject.FindById<ControlNode>("spot_22");
			_spot_23 = _sceneObject.FindById<ControlNode>("spot_23");
			_spot_24 = _sceneObject.FindById<ControlNode>("spot_24");
			_spot_25 = _sceneObject.FindById<ControlNode>("spot_25");
			_spot_26 = _sceneObject.FindById<ControlNode>("spot_26");
			_spot_27 = _sceneObject.FindById<ControlNode>("spot_27");
			_spot_28 = _sceneObject.FindById<ControlNode>("spot_28");
			_spot_29 = _sceneObject.FindById<ControlNode>("spot_29");
			_spot_30 = _sceneObject.FindById<ControlNode>("spot_30");
			_spot_31 = _sceneObject.FindById<ControlNode>("spot_31");
			_spot_32 = _sceneObject.FindById<ControlNode>("spot_32");
			_spot_33 = _sceneObject.FindById<ControlNode>("spot_33");
			_spot_34 = _sceneObject.FindById<ControlNode>("spot_34");
			_spot_35 = _sceneObject.FindById<ControlNode>("spot_35");
			_spot_36 = _sceneObject.FindById<ControlNode>("spot_36");
			_spot_37 = _sceneObject.FindById<ControlNode>("spot_37");
			_spot_38 = _sceneObject.FindById<ControlNode>("spot_38");

			base.InitializeComponents();
		}
	}
}
