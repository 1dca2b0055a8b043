/*
 * Binds the super jackpot wheel scene to code, in the same pattern as the other wheels.
 * InitializeComponents finds the root, WheelContent, Wheel and six sector containers by id before
 * calling the base version. InitializeWheelSectors pairs each sector with its lose and win
 * handlers through the inherited InitializeSector. Each handler sends one States string to the
 * WheelContent state machine. The init, start and stop names reach the base class through three
 * overrides.
 */
namespace ZALVETIA.Common.UserInterface.Jackpot {

	using Evtero.Fsm;
	using Evtero.Scene.V3;

	using Slots.Common.Scene.Resources;

	/// <summary>
	/// The attribute names the scene file for this wheel; the ids in InitializeComponents are
	/// looked up among that scene's nodes.
	/// </summary>
	[SceneResource("Jackpot/JackpotMinigame/sceneWheel4.object", SceneAspect.CustomAspect)]
	public class JackpotWheelSuper : JackpotWheel {
		protected ControlNode _root;

		/// <summary>
		/// Target of every SendEvent in this class and the value of WheelContentSceneObject; it
		/// stays null until InitializeComponents runs.
		/// </summary>
		protected ControlNode _wheelContent;

		protected ContainerNode _wheel;

		protected ContainerNode _super;

		/// <summary>
		/// The sectors are _super, _major, _x25, _super_1, _grand and _minor, each found under
		/// _wheel by the id matching its field name. _super and _super_1 are distinct sectors.
		/// </summary>
		protected ContainerNode _major;

		protected ContainerNode _x25;

		protected ContainerNode _super_1;

		protected ContainerNode _grand;

		protected ContainerNode _minor;

		protected override ControlNode WheelContentSceneObject {
			get {
				return _wheelContent;
			}
		}

		/// <summary>
		/// The start, stop and init names come from the same States table the handlers send, so
		/// each also matches one of the public event methods.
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

		public JackpotWheelSuper(AbstractNode rootNode) : base(rootNode) {

		}

		/// <summary>
		/// Every call gives the sector's Lose handler first and its Win handler second. The jackpot
		/// name is passed through unchanged to each of the six calls.
		/// </summary>
		protected override void InitializeWheelSectors(string jackpotName) {
			InitializeSector(jackpotName, _super, WheelContent_SuperLose, WheelContent_SuperWin);

			InitializeSector(jackpotName, _major, WheelContent_MajorLose, WheelContent_MajorWin);

			InitializeSector(jackpotName, _x25, WheelContent_X25Lose, WheelContent_X25Win);

			InitializeSector(jackpotName, _super_1, WheelContent_Super1Lose, WheelContent_Super1Win);

			InitializeSector(jackpotName, _grand, WheelContent_GrandLose, WheelContent_GrandWin);

			InitializeSector(jackpotName, _minor, WheelContent_MinorLose, WheelContent_MinorWin);
		}

		/// <summary>
		/// Handlers do no checks and depend on _wheelContent being set; calling one before
		/// InitializeComponents throws a null reference.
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

		public void WheelContent_MajorWin() {
			_wheelContent.StateMachine.SendEvent(States.MajorWin);
		}

		public void WheelContent_MajorLose() {
			_wheelContent.StateMachine.SendEvent(States.MajorLose);
		}

		public void WheelContent_GrandWin() {
			_wheelContent.StateMachine.SendEvent(States.GrandWin);
		}

		public void WheelContent_GrandLose() {
			_wheelContent.StateMachine.SendEvent(States.GrandLose);
		}

		public void WheelContent_X25Win() {
			_wheelContent.StateMachine.SendEvent(States.X25Win);
		}

		public void WheelContent_X25Lose() {
			_wheelContent.StateMachine.SendEvent(States.X25Lose);
		}

		public void WheelContent_Super1Win() {
			_wheelContent.StateMachine.SendEvent(States.Super1Win);
		}

		public void WheelContent_Super1Lose() {
			_wheelContent.StateMachine.SendEvent(States.Super1Lose);
		}

		public void WheelContent_SuperWin() {
			_wheelContent.StateMachine.SendEvent(States.SuperWin);
		}

		public void WheelContent_SuperLose() {
			_wheelContent.StateMachine.SendEvent(States.SuperLose);
		}

		/// <summary>
		/// Start, WheelStart and WheelStop are not bound to any sector by InitializeWheelSectors;
		/// WheelStart and WheelStop double as the base-facing state names.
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
		/// These are event names, not display text. Their values go unchanged to SendEvent, so
		/// changing one changes what the state machine receives.
		/// </summary>
		public static class States {
			public const string Init = "init";
			public const string MinorWin = "minor_win";
			public const string MinorLose = "minor_lose";
			public const string MajorWin = "major_win";
			public const string MajorLose = "major_lose";
			public const string GrandWin = "grand_win";
			public const string GrandLose = "grand_lose";
			public const string X25Win = "x25_win";
			public const string X25Lose = "x25_lose";
			public const string Super1Win = "super_1_win";
			public const string Super1Lose = "super_1_lose";
			public const string SuperWin = "super_win";
			public const string SuperLose = "super_lose";
			public const string Start = "start";
			public const string WheelStart = "wheel_start";
			public const string WheelStop = "wheel_stop";
		}

		/// <summary>
		/// The lookups form a chain from Root down to the sectors, each searching inside the
		/// previous result. base.InitializeComponents is called only after every field is assigned.
		/// </summary>
		protected override void InitializeComponents() {
			_root = _sceneObject.FindById<ControlNode>("Root");
			_wheelContent = _root.FindById<ControlNode>("WheelContent");
			_wheel = _wheelContent.FindById<ContainerNode>("Wheel");
			_super = _wheel.FindById<ContainerNode>("super");
			_major = _wheel.FindById<ContainerNode>("major");
			_x25 = _wheel.FindById<ContainerNode>("x25");
			_super_1 = _wheel.FindById<ContainerNode>("super_1");
			_grand = _wheel.FindById<ContainerNode>("grand");
			_minor = _wheel.FindById<ContainerNode>("minor");
			base.InitializeComponents();
		}
	}
}
