/*
 * Drives the major jackpot wheel scene, whose logic and object aspects come from the resource on
 * the class. InitializeComponents walks Root, then WheelContent, then Wheel to find six sectors:
 * two each of major, x25 and minor. InitializeWheelSectors passes each sector to the base
 * InitializeSector with the jackpot name and a lose and a win callback. Each callback sends a
 * single fixed event to the state machine on WheelContent. The state-name properties tell the base
 * class which of those events start, stop and reset the wheel.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Jackpot
{
    [SceneResource("Jackpot/JackpotMinigame/sceneWheel2.object", SceneAspect.LOGIC | SceneAspect.OBJECT)]
    public class JackpotWheelMajor : JackpotWheel
    {
        #region Scene node initialization.

        /// <summary>
        /// Every sector lookup runs through _root and _wheelContent. _wheelContent also carries the
        /// state machine that every method below sends events to.
        /// </summary>
        protected ControlNode _root;
        protected ControlNode _wheelContent;
        protected ContainerNode _wheel;
        protected ContainerNode _major;
        protected ContainerNode _x25;
        protected ContainerNode _minor;
        protected ContainerNode _major_1;
        protected ContainerNode _x25_1;
        protected ContainerNode _minor_1;

        /// <summary>
        /// Returns the node whose state machine the base class drives. It is null until
        /// InitializeComponents assigns it.
        /// </summary>
        protected override ControlNode WheelContentSceneObject
        {
            get { return _wheelContent; }
        }

        /// <summary>
        /// These names match the events sent by WheelContent_WheelStart, WheelContent_WheelStop and
        /// WheelContent_Init. If the scene renames one of these states, both this property and the
        /// method must change.
        /// </summary>
        protected override string WheelStartStateName
        {
            get { return "wheel_start"; }
        }

        protected override string WheelEndStateName
        {
            get { return "wheel_stop"; }
        }

        protected override string WheelInitStateName
        {
            get { return "init"; }
        }

        protected override void InitializeComponents()
        {
            // Lookups must follow this order, because each searches under the node found just
            // before it. All six sectors are searched under _wheel.
            _root = _sceneObject.FindById<ControlNode>("Root");
            _wheelContent = _root.FindById<ControlNode>("WheelContent");
            _wheel = _wheelContent.FindById<ContainerNode>("Wheel");
            _major = _wheel.FindById<ContainerNode>("major");
            _x25 = _wheel.FindById<ContainerNode>("x25");
            _minor = _wheel.FindById<ContainerNode>("minor");
            _major_1 = _wheel.FindById<ContainerNode>("major_1");
            _x25_1 = _wheel.FindById<ContainerNode>("x25_1");
            _minor_1 = _wheel.FindById<ContainerNode>("minor_1");

            // Base setup comes after the lookups, so the fields are in place if it uses them.
            base.InitializeComponents();
        }
        #endregion

        #region Play logic.

        public JackpotWheelMajor(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        /// <summary>
        /// Each call hands over the lose callback first and the win callback second. Unlike the
        /// grand wheel, this wheel has no grand sector and two x25 sectors.
        /// </summary>
        protected override void InitializeWheelSectors(string jackpotName)
        {
            InitializeSector(jackpotName, _major,
                            WheelContent_MajorLose,
                            WheelContent_MajorWin);

            InitializeSector(jackpotName, _x25,
                            WheelContent_X25Lose,
                            WheelContent_X25Win);
            
            InitializeSector(jackpotName, _minor,
                            WheelContent_MinorLose,
                            WheelContent_MinorWin);
            
            InitializeSector(jackpotName, _major_1,
                            WheelContent_Major1Lose,
                            WheelContent_Major1Win);

            // x25_1 has its own events, x25_1_lose and x25_1_win, which are kept apart from the
            // ones used by the first x25 sector.
            InitializeSector(jackpotName, _x25_1,
                            WheelContent_X251Lose,
                            WheelContent_X251Win);
            
            InitializeSector(jackpotName, _minor_1,
                            WheelContent_Minor1Lose,
                            WheelContent_Minor1Win);
        }

        #endregion

        #region States and special methods.

        /// <summary>
        /// Each method here sends one constant event name. No check is made that the scene's state
        /// machine knows that event.
        /// </summary>
        public void WheelContent_Init()
        {
            _wheelContent.StateMachine.SendEvent("init");
        }

        public void WheelContent_Minor1Win()
        {
            _wheelContent.StateMachine.SendEvent("minor_1_win");
        }

        public void WheelContent_Minor1Lose()
        {
            _wheelContent.StateMachine.SendEvent("minor_1_lose");
        }

        public void WheelContent_X25Win()
        {
            _wheelContent.StateMachine.SendEvent("x25_win");
        }

        public void WheelContent_X25Lose()
        {
            _wheelContent.StateMachine.SendEvent("x25_lose");
        }

        public void WheelContent_X251Win()
        {
            _wheelContent.StateMachine.SendEvent("x25_1_win");
        }

        public void WheelContent_X251Lose()
        {
            _wheelContent.StateMachine.SendEvent("x25_1_lose");
        }

        public void WheelContent_MinorWin()
        {
            _wheelContent.StateMachine.SendEvent("minor_win");
        }

        public void WheelContent_MinorLose()
        {
            _wheelContent.StateMachine.SendEvent("minor_lose");
        }

        public void WheelContent_Major1Win()
        {
            _wheelContent.StateMachine.SendEvent("major_1_win");
        }

        public void WheelContent_Major1Lose()
        {
            _wheelContent.StateMachine.SendEvent("major_1_lose");
        }

        public void WheelContent_MajorWin()
        {
            _wheelContent.StateMachine.SendEvent("major_win");
        }

        public void WheelContent_MajorLose()
        {
            _wheelContent.StateMachine.SendEvent("major_lose");
        }

        /// <summary>
        /// start is a separate event from wheel_start. The base class is given only wheel_start,
        /// wheel_stop and init, through the state-name properties.
        /// </summary>
        public void WheelContent_Start()
        {
            _wheelContent.StateMachine.SendEvent("start");
        }

        public void WheelContent_WheelStart()
        {
            _wheelContent.StateMachine.SendEvent("wheel_start");
        }

        public void WheelContent_WheelStop()
        {
            _wheelContent.StateMachine.SendEvent("wheel_stop");
        }

        /// <summary>
        /// The methods above use string literals, not these constants, so a renamed event must be
        /// updated both here and in its method.
        /// </summary>
        public static class States
        {
            public const string Init = "init";
            public const string Minor1Win = "minor_1_win";
            public const string Minor1Lose = "minor_1_lose";
            public const string X25Win = "x25_win";
            public const string X25Lose = "x25_lose";
            public const string X251Win = "x25_1_win";
            public const string X251Lose = "x25_1_lose";
            public const string MinorWin = "minor_win";
            public const string MinorLose = "minor_lose";
            public const string Major1Win = "major_1_win";
            public const string Major1Lose = "major_1_lose";
            public const string MajorWin = "major_win";
            public const string MajorLose = "major_lose";
            public const string Start = "start";
            public const string WheelStart = "wheel_start";
            public const string WheelStop = "wheel_stop";
        }
        #endregion
    }
}
