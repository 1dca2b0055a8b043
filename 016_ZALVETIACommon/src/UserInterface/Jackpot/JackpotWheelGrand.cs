/*
 * Drives the grand jackpot wheel scene, whose logic and object aspects come from the resource on
 * the class. InitializeComponents walks Root, then WheelContent, then Wheel to reach six sector
 * nodes. InitializeWheelSectors hands each sector to the base InitializeSector, together with the
 * jackpot name, a lose callback and a win callback. Every callback and every other public method
 * sends one fixed event to the state machine on WheelContent. The three state-name properties give
 * the base class the start, stop and init names from that same set of events.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Jackpot
{
    [SceneResource("Jackpot/JackpotMinigame/sceneWheel3.object", SceneAspect.LOGIC | SceneAspect.OBJECT)]
    public class JackpotWheelGrand : JackpotWheel
    {
        #region Scene node initialization.

        /// <summary>
        /// _root and _wheelContent are the ancestors that every sector lookup goes through.
        /// _wheelContent also owns the state machine that receives every event sent below.
        /// </summary>
        protected ControlNode _root;
        protected ControlNode _wheelContent;
        protected ContainerNode _wheel;
        protected ContainerNode _grand;
        protected ContainerNode _x25;
        protected ContainerNode _minor;
        protected ContainerNode _grand_1;
        protected ContainerNode _major;
        protected ContainerNode _minor_1;

        /// <summary>
        /// Gives the base class the node whose state machine receives the wheel events. It returns
        /// null until InitializeComponents has run.
        /// </summary>
        protected override ControlNode WheelContentSceneObject
        {
            get { return _wheelContent; }
        }

        /// <summary>
        /// These three names equal the events sent by WheelContent_WheelStart,
        /// WheelContent_WheelStop and WheelContent_Init. A state renamed in the scene must
        /// therefore change in both places.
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
            // Each line searches under the node found on the line before, and every sector is
            // searched under _wheel, so Root, WheelContent and Wheel must be found in this order.
            _root = _sceneObject.FindById<ControlNode>("Root");
            _wheelContent = _root.FindById<ControlNode>("WheelContent");
            _wheel = _wheelContent.FindById<ContainerNode>("Wheel");
            _grand = _wheel.FindById<ContainerNode>("grand");
            _x25 = _wheel.FindById<ContainerNode>("x25");
            _minor = _wheel.FindById<ContainerNode>("minor");
            _grand_1 = _wheel.FindById<ContainerNode>("grand_1");
            _major = _wheel.FindById<ContainerNode>("major");
            _minor_1 = _wheel.FindById<ContainerNode>("minor_1");

            // Base setup runs last, so WheelContentSceneObject and the sector fields are already
            // set if it reads them.
            base.InitializeComponents();
        }
        #endregion

        #region Play logic.

        public JackpotWheelGrand(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        /// <summary>
        /// Every call passes the lose callback before the win callback. This wheel has two grand
        /// sectors, two minor sectors, one x25 and one major.
        /// </summary>
        protected override void InitializeWheelSectors(string jackpotName)
        {
            InitializeSector(jackpotName, _grand,
                            WheelContent_GrandLose,
                            WheelContent_GrandWin);

            InitializeSector(jackpotName, _x25,
                            WheelContent_X25Lose,
                            WheelContent_X25Win);

            InitializeSector(jackpotName, _minor,
                            WheelContent_MinorLose,
                            WheelContent_MinorWin);

            // grand_1 is a separate node from grand and has its own pair of events, so it gets its
            // own pair of methods rather than reusing WheelContent_GrandLose and
            // WheelContent_GrandWin.
            InitializeSector(jackpotName, _grand_1,
                            WheelContent_Grand1Lose,
                            WheelContent_Grand1Win);

            InitializeSector(jackpotName, _major,
                            WheelContent_MajorLose,
                            WheelContent_MajorWin);

            InitializeSector(jackpotName, _minor_1,
                            WheelContent_Minor1Lose,
                            WheelContent_Minor1Win);
        }

        #endregion

        #region States and special methods.

        /// <summary>
        /// Each method in this region sends one fixed event name and returns. Nothing here checks
        /// that the scene's state machine defines that event.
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

        public void WheelContent_MajorWin()
        {
            _wheelContent.StateMachine.SendEvent("major_win");
        }

        public void WheelContent_MajorLose()
        {
            _wheelContent.StateMachine.SendEvent("major_lose");
        }

        public void WheelContent_MinorWin()
        {
            _wheelContent.StateMachine.SendEvent("minor_win");
        }

        public void WheelContent_MinorLose()
        {
            _wheelContent.StateMachine.SendEvent("minor_lose");
        }

        public void WheelContent_Grand1Win()
        {
            _wheelContent.StateMachine.SendEvent("grand_1_win");
        }

        public void WheelContent_Grand1Lose()
        {
            _wheelContent.StateMachine.SendEvent("grand_1_lose");
        }

        public void WheelContent_GrandWin()
        {
            _wheelContent.StateMachine.SendEvent("grand_win");
        }

        public void WheelContent_GrandLose()
        {
            _wheelContent.StateMachine.SendEvent("grand_lose");
        }

        /// <summary>
        /// start is separate from wheel_start. Only wheel_start, wheel_stop and init are exposed to
        /// the base class through the state-name properties.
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
        /// The methods above send literal strings rather than these constants, so renaming an event
        /// means changing both the constant and the matching method.
        /// </summary>
        public static class States
        {
            public const string Init = "init";
            public const string Minor1Win = "minor_1_win";
            public const string Minor1Lose = "minor_1_lose";
            public const string X25Win = "x25_win";
            public const string X25Lose = "x25_lose";
            public const string MajorWin = "major_win";
            public const string MajorLose = "major_lose";
            public const string MinorWin = "minor_win";
            public const string MinorLose = "minor_lose";
            public const string Grand1Win = "grand_1_win";
            public const string Grand1Lose = "grand_1_lose";
            public const string GrandWin = "grand_win";
            public const string GrandLose = "grand_lose";
            public const string Start = "start";
            public const string WheelStart = "wheel_start";
            public const string WheelStop = "wheel_stop";
        }
        #endregion
    }
}
