/*
 * Binds the ultimate jackpot wheel scene to code. InitializeComponents finds the root,
 * WheelContent, Wheel and six sector containers by id and then defers to the base class.
 * InitializeWheelSectors registers each sector with the jackpot name and its lose and win handlers
 * via the inherited InitializeSector. Every handler sends one States event to the WheelContent
 * state machine. The three state-name properties expose the init, start and stop names to the base
 * class.
 */
namespace ZALVETIA.Common.UserInterface.Jackpot {

	using Evtero.Fsm;
	using Evtero.Scene.V3;

	using Slots.Common.Scene.Resources;

	/// <summary>
	/// The attribute names the scene file for this wheel; InitializeComponents searches that
	/// scene's nodes by id.
	/// </summary>
	[SceneResource("Jackpot/JackpotMinigame/sceneWheel5.object", SceneAspect.CustomAspect)]
	public class JackpotWheelUltimate : JackpotWheel {
		protected ControlNode _root;
		/// <summary>
		/// Every handler sends to this control's state machine, and WheelContentSceneObject returns
		/// it, so both need InitializeComponents to have run first.
		/// </summary>
		protected ControlNode _wheelContent;
		protected ContainerNode _wheel;
		/// <summary>
		/// The six sector containers are each found under _wheel by the id equal to the field name
		/// without the underscore.
		/// </summary>
		protected ContainerNode _ultimate;
		protected ContainerNode _major;
		protected ContainerNode _x25;
		protected ContainerNode _super;
		protected ContainerNode _grand;
		protected ContainerNode _minor;

		protected override ControlNode WheelContentSceneObject {
			get {
				return _wheelContent;
			}
		}

		/// <summary>
		/// WheelStart and WheelStop serve both as the state names read by the base class and as the
		/// events sent by the matching public handlers.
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

		public JackpotWheelUltimate(AbstractNode rootNode) : base(rootNode) {

		}

		/// <summary>
		/// The sector pairs follow one pattern: jackpot name, container, Lose handler, then Win
		/// handler. Unlike the super wheel, the _super sector here has no _1 twin, and _ultimate
		/// takes its first slot.
		/// </summary>
		protected override void InitializeWheelSectors(string jackpotName) {
			InitializeSector(jackpotName, _ultimate, WheelContent_UltimateLose, WheelContent_UltimateWin);

			InitializeSector(jackpotName, _major, WheelContent_MajorLose, WheelContent_MajorWin);

			InitializeSector(jackpotName, _x25, WheelContent_X25Lose, WheelContent_X25Win);

			InitializeSector(jackpotName, _super, WheelContent_SuperLose, WheelContent_SuperWin);

			InitializeSector(jackpotName, _grand, WheelContent_GrandLose, WheelContent_GrandWin);

			InitializeSector(jackpotName, _minor, WheelContent_MinorLose, WheelContent_MinorWin);
		}

		/// <summary>
		/// Each public handler only forwards a constant to SendEvent and fails with a null
		/// reference if _wheelContent has not been found yet.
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

		public void WheelContent_SuperWin() {
			_wheelContent.StateMachine.SendEvent(States.SuperWin);
		}

		public void WheelContent_SuperLose() {
			_wheelContent.StateMachine.SendEvent(States.SuperLose);
		}

		/// <summary>
		/// The ultimate pair is used only for the _ultimate sector; every other pair matches the
		/// sector of the same name.
		/// </summary>
		public void WheelContent_UltimateWin() {
			_wheelContent.StateMachine.SendEvent(States.UltimateWin);
		}

		public void WheelContent_UltimateLose() {
			_wheelContent.StateMachine.SendEvent(States.UltimateLose);
		}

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
		/// These constants are the event vocabulary shared by all handlers and state-name
		/// overrides; values go unchanged to SendEvent.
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
			public const string SuperWin = "super_win";
			public const string SuperLose = "super_lose";
			public const string UltimateWin = "ultimate_win";
			public const string UltimateLose = "ultimate_lose";
			public const string Start = "start";
			public const string WheelStart = "wheel_start";
			public const string WheelStop = "wheel_stop";
		}

		/// <summary>
		/// Lookups run from Root down, each inside the node found before it. The base call runs
		/// only after every field is set, so inherited code reading WheelContentSceneObject gets a
		/// filled value.
		/// </summary>
		protected override void InitializeComponents() {
			_root = _sceneObject.FindById<ControlNode>("Root");
			_wheelContent = _root.FindById<ControlNode>("WheelContent");
			_wheel = _wheelContent.FindById<ContainerNode>("Wheel");
			_ultimate = _wheel.FindById<ContainerNode>("ultimate");
			_major = _wheel.FindById<ContainerNode>("major");
			_x25 = _wheel.FindById<ContainerNode>("x25");
			_super = _wheel.FindById<ContainerNode>("super");
			_grand = _wheel.FindById<ContainerNode>("grand");
			_minor = _wheel.FindById<ContainerNode>("minor");
			base.InitializeComponents();
		}
	}
}
