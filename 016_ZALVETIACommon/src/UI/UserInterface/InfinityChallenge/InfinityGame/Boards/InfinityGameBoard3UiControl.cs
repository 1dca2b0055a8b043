/*
 * Binds a 32-spot board, reported as the AirRealm board type, to a landscape scene and drives it
 * through named state machine events. InitializeComponents looks up every node by id and then runs
 * the base. OnInitialize, which reads those fields, fills the inherited Spots collection in
 * numeric order. The other overrides turn the base's board calls into events on three nodes: the
 * start-spot animation, the card video and the background sound. Async overrides return the posted
 * event's task, and the helper methods send events with nothing to await.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

// ReSharper disable InconsistentNaming
#pragma warning disable 1591

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.Boards
{
    /// <summary>
    /// Each id looked up in InitializeComponents is searched for in the scene object this attribute
    /// names, so renaming a node there breaks the matching lookup.
    /// </summary>
    [SceneResource("FourElementsInfinity/Boards/sceneBoard_3.object", SceneAspect.Landscape)]
    public class InfinityGameBoard3UiControl : InfinityChallengeDynamicBoardBase
    {
        /// <summary>
        /// The 32 spot fields are declared in no numeric order, which has no effect, because
        /// OnInitialize adds them to Spots by number.
        /// </summary>
        protected ControlNode _spot_0;
        protected ControlNode _spot_16;
        protected ControlNode _spot_4;
        protected ControlNode _spot_3;
        protected ControlNode _spot_2;
        protected ControlNode _spot_1;
        protected ControlNode _spot_5;
        protected ControlNode _spot_6;
        protected ControlNode _spot_7;
        protected ControlNode _spot_8;
        protected ControlNode _spot_9;
        protected ControlNode _spot_10;
        protected ControlNode _spot_15;
        protected ControlNode _spot_14;
        protected ControlNode _spot_13;
        protected ControlNode _spot_12;
        protected ControlNode _spot_11;
        protected ControlNode _spot_19;
        protected ControlNode _spot_18;
        protected ControlNode _spot_17;
        protected ControlNode _spot_20;
        protected ControlNode _spot_21;
        protected ControlNode _spot_22;
        protected ControlNode _spot_23;
        protected ControlNode _spot_24;
        protected ControlNode _spot_25;
        protected ControlNode _spot_26;
        protected ControlNode _spot_31;
        protected ControlNode _spot_30;
        protected ControlNode _spot_29;
        protected ControlNode _spot_28;
        protected ControlNode _spot_27;
        /// <summary>
        /// This node's state machine takes the init, start, finish and idle events, and it is also
        /// the parent searched for playerHolder.
        /// </summary>
        protected ControlNode _startSpotAnim;
        /// <summary>
        /// This node takes the default, reward and mission events; both card-opening overrides post
        /// to it.
        /// </summary>
        protected ControlNode _cardWinVideo;
        protected ControlNode _missionCardHolder;
        protected ControlNode _bgSound;
        /// <summary>
        /// Unlike the other nodes, this one is looked up inside _startSpotAnim rather than in the
        /// whole scene object.
        /// </summary>
        protected ControlNode _playerHolder;

        /// <summary>
        /// The control itself is returned as the root node.
        /// </summary>
        public override AbstractNode RootNode => this;
        public override ContainerNode UserAvatarHolder => _playerHolder;
        public override ContainerNode MissionCardHolder => _missionCardHolder;
        /// <summary>
        /// The board type is fixed here and is not read from the scene.
        /// </summary>
        public override InfinityChallengeBoardType BoardType => InfinityChallengeBoardType.AirRealm;

        public InfinityGameBoard3UiControl(AbstractNode node) : base(node) { }

        /// <summary>
        /// The spot fields are only set by InitializeComponents, so entries added here are the
        /// found nodes only if those lookups have already run.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Adding runs from _spot_0 to _spot_31, so positions in Spots follow the numeric
            // suffix; _spot_16 is declared second yet is the seventeenth one added.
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
        }

        /// <summary>
        /// The task from PostStateMachineEventAsync is returned, not awaited, so the caller decides
        /// whether to wait on the reward event.
        /// </summary>
        public override Task OpenRewardCardAsync()
        {
            return _cardWinVideo.PostStateMachineEventAsync(States.Reward);
        }

        public override Task OpenMissionCardAsync()
        {
            return _cardWinVideo.PostStateMachineEventAsync(States.Mission);
        }

        /// <summary>
        /// Starting is a plain synchronous SendEvent of the start event, so there is nothing to
        /// await here.
        /// </summary>
        public override void ActivateStartState()
        {
            StartSpotAnim_Start();
        }

        /// <summary>
        /// Only the finish step is posted asynchronously; the sync StartSpotAnim_Finish helper is
        /// not what this override uses.
        /// </summary>
        public override Task ActivateFinishState()
        {
            return _startSpotAnim.PostStateMachineEventAsync(States.Finish);
        }

        /// <summary>
        /// The progress state maps to the start-spot animation's idle event.
        /// </summary>
        public override void ActivateProgressState()
        {
            StartSpotAnim_Idle();
        }

        public override void PlayMusic()
        {
            BgSound_Play();
        }

        /// <summary>
        /// Stopping the music sends mute to the sound node.
        /// </summary>
        public override void StopMusic()
        {
            BgSound_Mute();
        }

        /// <summary>
        /// These strings are the event names sent to the scene's state machines and must match them
        /// exactly; in this class Init, Start, Finish and Idle go to _startSpotAnim, Default,
        /// Reward and Mission to _cardWinVideo, and Play and Mute to _bgSound.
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
        /// Each helper sends one event straight through the node's StateMachine.SendEvent and
        /// returns nothing, unlike the Post-based async overrides.
        /// </summary>
        public void StartSpotAnim_Init()
        {
            _startSpotAnim.StateMachine.SendEvent(States.Init);
        }
        public void StartSpotAnim_Start()
        {
            _startSpotAnim.StateMachine.SendEvent(States.Start);
        }
        public void StartSpotAnim_Finish()
        {
            _startSpotAnim.StateMachine.SendEvent(States.Finish);
        }
        public void StartSpotAnim_Idle()
        {
            _startSpotAnim.StateMachine.SendEvent(States.Idle);
        }
        /// <summary>
        /// Default is the only card video event that no override here sends.
        /// </summary>
        public void CardWinVideo_Default()
        {
            _cardWinVideo.StateMachine.SendEvent(States.Default);
        }
        public void CardWinVideo_Reward()
        {
            _cardWinVideo.StateMachine.SendEvent(States.Reward);
        }
        public void CardWinVideo_Mission()
        {
            _cardWinVideo.StateMachine.SendEvent(States.Mission);
        }
        public void BgSound_Play()
        {
            _bgSound.StateMachine.SendEvent(States.Play);
        }
        public void BgSound_Mute()
        {
            _bgSound.StateMachine.SendEvent(States.Mute);
        }
        /// <summary>
        /// Every node field is assigned here, in the same order as the declarations, before the
        /// base runs.
        /// </summary>
        protected override void InitializeComponents()
        {
            _spot_0 = _sceneObject.FindById<ControlNode>("spot_0");
            _spot_16 = _sceneObject.FindById<ControlNode>("spot_16");
            _spot_4 = _sceneObject.FindById<ControlNode>("spot_4");
            _spot_3 = _sceneObject.FindById<ControlNode>("spot_3");
            _spot_2 = _sceneObject.FindById<ControlNode>("spot_2");
            _spot_1 = _sceneObject.FindById<ControlNode>("spot_1");
            _spot_5 = _sceneObject.FindById<ControlNode>("spot_5");
            _spot_6 = _sceneObject.FindById<ControlNode>("spot_6");
            _spot_7 = _sceneObject.FindById<ControlNode>("spot_7");
            _spot_8 = _sceneObject.FindById<ControlNode>("spot_8");
            _spot_9 = _sceneObject.FindById<ControlNode>("spot_9");
            _spot_10 = _sceneObject.FindById<ControlNode>("spot_10");
            _spot_15 = _sceneObject.FindById<ControlNode>("spot_15");
            _spot_14 = _sceneObject.FindById<ControlNode>("spot_14");
            _spot_13 = _sceneObject.FindById<ControlNode>("spot_13");
            _spot_12 = _sceneObject.FindById<ControlNode>("spot_12");
            _spot_11 = _sceneObject.FindById<ControlNode>("spot_11");
            _spot_19 = _sceneObject.FindById<ControlNode>("spot_19");
            _spot_18 = _sceneObject.FindById<ControlNode>("spot_18");
            _spot_17 = _sceneObject.FindById<ControlNode>("spot_17");
            _spot_20 = _sceneObject.FindById<ControlNode>("spot_20");
            _spot_21 = _sceneObject.FindById<ControlNode>("spot_21");
            _spot_22 = _sceneObject.FindById<ControlNode>("spot_22");
            _spot_23 = _sceneObject.FindById<ControlNode>("spot_23");
            _spot_24 = _sceneObject.FindById<ControlNode>("spot_24");
            _spot_25 = _sceneObject.FindById<ControlNode>("spot_25");
            _spot_26 = _sceneObject.FindById<ControlNode>("spot_26");
            _spot_31 = _sceneObject.FindById<ControlNode>("spot_31");
            _spot_30 = _sceneObject.FindById<ControlNode>("spot_30");
            _spot_29 = _sceneObject.FindById<ControlNode>("spot_29");
            _spot_28 = _sceneObject.FindById<ControlNode>("spot_28");
            _spot_27 = _sceneObject.FindById<ControlNode>("spot_27");
            _startSpotAnim = _sceneObject.FindById<ControlNode>("startSpotAnim");
            _cardWinVideo = _sceneObject.FindById<ControlNode>("cardWinVideo");
            _missionCardHolder = _sceneObject.FindById<ControlNode>("missionCardHolder");
            _bgSound = _sceneObject.FindById<ControlNode>("bgSound");
            // This lookup must stay after the _startSpotAnim assignment above, since it searches
            // inside that node.
            _playerHolder = _startSpotAnim.FindById<ControlNode>("playerHolder");

            // The base runs last, so the fields and the holder properties that return them are
            // already set when it runs.
            base.InitializeComponents();
        }
    }
}
