/*
 * Binds the WaterRealm board scene to the common dynamic-board base. It resolves 42 spot nodes
 * (spot_0 to spot_41) by id, along with the start-spot animation, card video, sound, mission-card
 * and player-holder nodes, and registers the spots in numeric order. The base-class hooks map onto
 * state-machine events: the start and progress states drive the start-spot animation, card reveals
 * drive the card video, and the music calls drive the sound node. OnInitialize reads the fields
 * that InitializeComponents fills, so it depends on that lookup having run first.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.Boards
{
	/// <summary>
	/// Scene file loaded for this control, registered for the wide aspect.
	/// </summary>
	[SceneResource("FourElementsInfinity/Boards/sceneBoard_5.object", SceneAspect.Wide)]
	public class InfinityGameBoard5UiControl : InfinityChallengeDynamicBoardBase
	{
		/// <summary>
		/// The spot fields are declared in scene order, not numeric order; their position in Spots
		/// comes only from the Add order in OnInitialize.
		/// </summary>
		protected ControlNode _spot_0;
		protected ControlNode _spot_21;
		protected ControlNode _spot_5;
		protected ControlNode _spot_4;
		protected ControlNode _spot_3;
		protected ControlNode _spot_2;
		protected ControlNode _spot_1;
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
		protected ControlNode _spot_20;
		protected ControlNode _spot_19;
		protected ControlNode _spot_18;
		protected ControlNode _spot_17;
		protected ControlNode _spot_27;
		protected ControlNode _spot_28;
		protected ControlNode _spot_26;
		protected ControlNode _spot_25;
		protected ControlNode _spot_24;
		protected ControlNode _spot_23;
		protected ControlNode _spot_22;
		protected ControlNode _spot_29;
		protected ControlNode _spot_30;
		protected ControlNode _spot_41;
		protected ControlNode _spot_40;
		protected ControlNode _spot_31;
		protected ControlNode _spot_32;
		protected ControlNode _spot_33;
		protected ControlNode _spot_34;
		protected ControlNode _spot_35;
		protected ControlNode _spot_36;
		protected ControlNode _spot_39;
		protected ControlNode _spot_38;
		protected ControlNode _spot_37;
		/// <summary>
		/// Holds the start-spot state machine and is also the parent searched for the player
		/// holder.
		/// </summary>
		protected ControlNode _startSpotAnim;
		protected ControlNode _cardWinVideo;
		protected ControlNode _missionCardHolder;
		protected ControlNode _bgSound;
		protected ControlNode _playerHolder;

		/// <summary>
		/// Event names used by the nodes' state machines. The methods below send matching string
		/// literals rather than these constants, so renaming a constant changes nothing they send.
		/// </summary>
		public static class States
		{
			public const string Init = "init";
			public const string Start = "start";
			public const string Finish = "finish";
			public const string Idle = "idle";
			public const string Default = "default";
			public const string Reward = "reward";
			public const string Mission = "mission";
			public const string Play = "play";
			public const string Mute = "mute";
		}

		/// <summary>
		/// The control itself serves as its root node.
		/// </summary>
		public override AbstractNode RootNode => this; 
		
		/// <summary>
		/// The avatar is placed under the holder found inside the start-spot animation node.
		/// </summary>
		public override ContainerNode UserAvatarHolder => _playerHolder;

		public override ContainerNode MissionCardHolder => _missionCardHolder;

		/// <summary>
		/// Fixed for this scene; another board type needs its own control class.
		/// </summary>
		public override InfinityChallengeBoardType BoardType => InfinityChallengeBoardType.WaterRealm;

		public InfinityGameBoard5UiControl(AbstractNode node) : base(node)
		{
		}

		protected override void OnInitialize()
		{
			// Base setup runs before this board adds its spots.
			base.OnInitialize();

			// Added in numeric order, so Spots[n] is spot_n: index 0 is spot_0 and index 41 is
			// spot_41, giving 42 entries. Reordering these lines changes which node each index
			// refers to.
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
			Spots.Add(_spot_39);
			Spots.Add(_spot_40);
			Spots.Add(_spot_41);
		}


		public override Task OpenRewardCardAsync()
		{
			// Posts the event instead of sending it, so the caller gets a task it can await.
			// CardWinVideo_Reward sends the same event without returning a task.
			return _cardWinVideo.PostStateMachineEventAsync("reward");
		}

		public override Task OpenMissionCardAsync()
		{
			// Same pattern as the reward card, using the mission event on the same video node.
			return _cardWinVideo.PostStateMachineEventAsync("mission");
		}

		public override void ActivateStartState()
		{
			// The start and progress states send events without returning a task; only the finish
			// state returns one.
			StartSpotAnim_Start();
		}

		public override Task ActivateFinishState()
		{
			// Awaitable counterpart of StartSpotAnim_Finish, which sends the same event
			// synchronously.
			return _startSpotAnim.PostStateMachineEventAsync("finish");
		}

		public override void ActivateProgressState()
		{
			StartSpotAnim_Idle();
		}

		/// <summary>
		/// The music hooks map directly onto the sound node's play and mute events.
		/// </summary>
		public override void PlayMusic()
		{
			BgSound_Play();
		}

		public override void StopMusic()
		{
			BgSound_Mute();
		}
		
		/// <summary>
		/// Each helper sends one named event to a single node's state machine and returns nothing.
		/// </summary>
		public void StartSpotAnim_Init()
		{
			_startSpotAnim.StateMachine.SendEvent("init");
		}

		public void StartSpotAnim_Start()
		{
			_startSpotAnim.StateMachine.SendEvent("start");
		}

		public void StartSpotAnim_Finish()
		{
			_startSpotAnim.StateMachine.SendEvent("finish");
		}

		public void StartSpotAnim_Idle()
		{
			_startSpotAnim.StateMachine.SendEvent("idle");
		}

		public void CardWinVideo_Default()
		{
			_cardWinVideo.StateMachine.SendEvent("default");
		}

		public void CardWinVideo_Reward()
		{
			_cardWinVideo.StateMachine.SendEvent("reward");
		}

		public void CardWinVideo_Mission()
		{
			_cardWinVideo.StateMachine.SendEvent("mission");
		}

		public void BgSound_Play()
		{
			_bgSound.StateMachine.SendEvent("play");
		}

		public void BgSound_Mute()
		{
			_bgSound.StateMachine.SendEvent("mute");
		}

		protected override void InitializeComponents()
		{
			// Each lookup result is stored in the field with the same number, whatever the
			// declaration order.
			_spot_0 = _sceneObject.FindById<ControlNode>("spot_0");
			_spot_21 = _sceneObject.FindById<ControlNode>("spot_21");
			_spot_5 = _sceneObject.FindById<ControlNode>("spot_5");
			_spot_4 = _sceneObject.FindById<ControlNode>("spot_4");
			_spot_3 = _sceneObject.FindById<ControlNode>("spot_3");
			_spot_2 = _sceneObject.FindById<ControlNode>("spot_2");
			_spot_1 = _sceneObject.FindById<ControlNode>("spot_1");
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
			_spot_20 = _sceneObject.FindById<ControlNode>("spot_20");
			_spot_19 = _sceneObject.FindById<ControlNode>("spot_19");
			_spot_18 = _sceneObject.FindById<ControlNode>("spot_18");
			_spot_17 = _sceneObject.FindById<ControlNode>("spot_17");
			_spot_27 = _sceneObject.FindById<ControlNode>("spot_27");
			_spot_28 = _sceneObject.FindById<ControlNode>("spot_28");
			_spot_26 = _sceneObject.FindById<ControlNode>("spot_26");
			_spot_25 = _sceneObject.FindById<ControlNode>("spot_25");
			_spot_24 = _sceneObject.FindById<ControlNode>("spot_24");
			_spot_23 = _sceneObject.FindById<ControlNode>("spot_23");
			_spot_22 = _sceneObject.FindById<ControlNode>("spot_22");
			_spot_29 = _sceneObject.FindById<ControlNode>("spot_29");
			_spot_30 = _sceneObject.FindById<ControlNode>("spot_30");
			_spot_41 = _sceneObject.FindById<ControlNode>("spot_41");
			_spot_40 = _sceneObject.FindById<ControlNode>("spot_40");
			_spot_31 = _sceneObject.FindById<ControlNode>("spot_31");
			_spot_32 = _sceneObject.FindById<ControlNode>("spot_32");
			_spot_33 = _sceneObject.FindById<ControlNode>("spot_33");
			_spot_34 = _sceneObject.FindById<ControlNode>("spot_34");
			_spot_35 = _sceneObject.FindById<ControlNode>("spot_35");
			_spot_36 = _sceneObject.FindById<ControlNode>("spot_36");
			_spot_39 = _sceneObject.FindById<ControlNode>("spot_39");
			_spot_38 = _sceneObject.FindById<ControlNode>("spot_38");
			_spot_37 = _sceneObject.FindById<ControlNode>("spot_37");
			_startSpotAnim = _sceneObject.FindById<ControlNode>("startSpotAnim");
			_cardWinVideo = _sceneObject.FindById<ControlNode>("cardWinVideo");
			_missionCardHolder = _sceneObject.FindById<ControlNode>("missionCardHolder");
			_bgSound = _sceneObject.FindById<ControlNode>("bgSound");
			// Searched under the start-spot animation node rather than the whole scene, so
			// _startSpotAnim must already be assigned and the holder must sit inside it.
			_playerHolder = _startSpotAnim.FindById<ControlNode>("playerHolder");
			// Base component setup runs only after this board's own nodes have been resolved.
			base.InitializeComponents();
		}
	}
}
