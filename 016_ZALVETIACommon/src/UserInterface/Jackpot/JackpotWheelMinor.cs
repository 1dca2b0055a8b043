/*
 * Binds the minor jackpot wheel scene to code. InitializeComponents finds the root, the
 * WheelContent control, the Wheel container and its six sector containers by id, then lets the
 * base class continue. InitializeWheelSectors passes each sector to the inherited InitializeSector
 * with the jackpot name and a pair of lose and win handlers. Each handler sends one fixed string
 * from States to the WheelContent state machine. The three state-name overrides give the base
 * class the init, start and stop names from the same table.
 */
namespace ZALVETIA.Common.UserInterface.Jackpot {

	using Evtero.Fsm;
	using Evtero.Scene.V3;

	using Slots.Common.Scene.Resources;

	/// <summary>
	/// The attribute names the scene file used for this wheel; the ids searched in
	/// InitializeComponents are node ids in that scene.
	/// </summary>
	[SceneResource("Jackpot/JackpotMinigame/sceneWheel1.object", SceneAspect.CustomAspect)]
	public class JackpotWheelMinor : JackpotWheel {
		protected ControlNode _root;

		/// <summary>
		/// Every WheelContent_ handler sends its event to this control's state machine, and
		/// WheelContentSceneObject returns it, so it must be set before either is used.
		/// </summary>
		protected ControlNode _wheelContent;

		protected ContainerNode _wheel;

		/// <summary>
		/// Each sector field is found under _wheel by the id matching its name. Plain and _1 fields
		/// such as _x12 and _x12_1 are separate sectors with their own events.
		/// </summary>
		protected ContainerNode _x12;

		protected ContainerNode _x25_1;

		protected ContainerNode _minor_1;

		protected ContainerNode _x12_1;

		protected ContainerNode _x25;

		protected ContainerNode _minor;

		protected override ControlNode WheelContentSceneObject {
			get {
				return _wheelContent;
			}
		}

		/// <summary>
		/// WheelStart is both the state name given to the base class and the event sent by
		/// WheelContent_WheelStart, so changing the constant changes both.
		/// </summary>
		protected override string WheelStartStateName {
			get {
				return States.WheelStart;
			}
		}

		protected override string WheelEndStateName {
			get {
				return States.WheelStop;
			}
		}

		protected override string WheelInitStateName {
			get {
				return States.Init;
			}
		}

		public JackpotWheelMinor(AbstractNode rootNode) : base(rootNode) {

		}

		/// <summary>
		/// Six sectors are registered. Each call passes the sector's Lose handler before its Win
		/// handler, so swapping the two arguments swaps which event that sector sends.
		/// </summary>
		protected override void InitializeWheelSectors(string jackpotName) {
			InitializeSector(jackpotName, _x12, WheelContent_X12Lose, WheelContent_X12Win);

			InitializeSector(jackpotName, _x25_1, WheelContent_X251Lose, WheelContent_X251Win);

			InitializeSector(jackpotName, _minor_1, WheelContent_Minor1Lose, WheelContent_Minor1Win);

			InitializeSector(jackpotName, _x12_1, WheelContent_X121Lose, WheelContent_X121Win);

			InitializeSector(jackpotName, _x25, WheelContent_X25Lose, WheelContent_X25Win);

			InitializeSector(jackpotName, _minor, WheelContent_MinorLose, WheelContent_MinorWin);
		}

		/// <summary>
		/// Each WheelContent_ handler forwards one States constant to SendEvent without checks, so
		/// it throws if InitializeComponents has not yet set _wheelContent.
		/// </summary>
		public void WheelContent_Init() {
			_wheelContent.StateMachine.SendEvent(States.Init);
		}

		public void WheelContent_MinorWin() {
			_wheelContent.StateMachine.SendEvent(States.MinorWin);
		}

		public void WheelContent_MinorLose() {
			_wheelContent.StateMachine.SendEvent(States.MinorLose);
		}

		/// <summary>
		/// These strings are passed unchanged to SendEvent, so renaming a value changes the event
		/// name the WheelContent state machine receives.
		/// </summary>
		public static class States {
			public const string Init = "init";
			public const string MinorWin = "minor_win";
			public const string MinorLose = "minor_lose";
			public const string X251Win = "x25_1_win";
			public const string X251Lose = "x25_1_lose";
			public const string X25Win = "x25_win";
			public const string X25Lose = "x25_lose";
			public const string Minor1Win = "minor_1_win";
			public const string Minor1Lose = "minor_1_lose";
			public const string X121Win = "x12_1_win";
			public const string X121Lose = "x12_1_lose";
			public const string X12Win = "x12_win";
			public const string X12Lose = "x12_lose";
			public const string Start = "start";
			public const string WheelStart = "wheel_start";
			public const string WheelStop = "wheel_stop";
		}

		public void WheelContent_X251Win() {
			_wheelContent.StateMachine.SendEvent(States.X251Win);
		}

		public void WheelContent_X251Lose() {
			_wheelContent.StateMachine.SendEvent(States.X251Lose);
		}

		public void WheelContent_X25Win() {
			_wheelContent.StateMachine.SendEvent(States.X25Win);
		}

		public void WheelContent_X25Lose() {
			_wheelContent.StateMachine.SendEvent(States.X25Lose);
		}

		public void WheelContent_Minor1Win() {
			_wheelContent.StateMachine.SendEvent(States.Minor1Win);
		}

		public void WheelContent_Minor1Lose() {
			_wheelContent.StateMachine.SendEvent(States.Minor1Lose);
		}

		public void WheelContent_X121Win() {
			_wheelContent.StateMachine.SendEvent(States.X121Win);
		}

		public void WheelContent_X121Lose() {
			_wheelContent.StateMachine.SendEvent(States.X121Lose);
		}

		public void WheelContent_X12Win() {
			_wheelContent.StateMachine.SendEvent(States.X12Win);
		}

		public void WheelContent_X12Lose() {
			_wheelContent.StateMachine.SendEvent(States.X12Lose);
		}

		/// <summary>
		/// Start, WheelStart and WheelStop belong to no sector; only WheelStart and WheelStop are
		/// also exposed through the state-name overrides.
		/// </summary>
		public void WheelContent_Start() {
			_wheelContent.StateMachine.SendEvent(States.Start);
		}

		public void WheelContent_WheelStart() {
			_wheelContent.StateMachine.SendEvent(States.WheelStart);
		}

		public void WheelContent_WheelStop() {
			_wheelContent.StateMachine.SendEvent(States.WheelStop);
		}

		/// <summary>
		/// Each lookup searches inside the node found just before it, so a missing Root,
		/// WheelContent or Wheel id breaks every lookup below it. The base call comes last, so all
		/// fields, including the one behind WheelContentSceneObject, are filled when inherited
		/// initialization continues.
		/// </summary>
		protected override void InitializeComponents() {
			_root = _sceneObject.FindById<ControlNode>("Root");
			_wheelContent = _root.FindById<ControlNode>("WheelContent");
			_wheel = _wheelContent.FindById<ContainerNode>("Wheel");
			_x12 = _wheel.FindById<ContainerNode>("x12");
			_x25_1 = _wheel.FindById<ContainerNode>("x25_1");
			_minor_1 = _wheel.FindById<ContainerNode>("minor_1");
			_x12_1 = _wheel.FindById<ContainerNode>("x12_1");
			_x25 = _wheel.FindById<ContainerNode>("x25");
			_minor = _wheel.FindById<ContainerNode>("minor");
			base.InitializeComponents();
		}
	}
}
