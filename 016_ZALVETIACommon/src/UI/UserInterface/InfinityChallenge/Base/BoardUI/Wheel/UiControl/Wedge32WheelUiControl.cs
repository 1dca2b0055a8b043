/*
 * Binds a 32-wedge wheel scene to the shared wheel control base: InitializeComponents finds the
 * wheel, a sound node and the wedges wedge_1 to wedge_32 under the wheel, and AddSegments copies
 * each wedge's current rotation angle into SegmentAngle keyed 1 to 32. PlayWheelSound, the base
 * hook for sound, forwards to the play event of the wheelSound state machine. AddSegments reads
 * the wedge fields, so it needs InitializeComponents to have run first; the angles are copied
 * floats, so later changes to a wedge's transform do not update the dictionary.
 */
namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel.UiControl
{
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Widgets;
    using Slots.Common.Scene.Resources;
    using System.Collections;
    using System.Collections.Generic;
    /// <summary>
    /// The scene at this path supplies the nodes whose ids InitializeComponents looks up.
    /// </summary>
    [SceneResource("InfinityCommon/BoardCommon/sceneWheel32.object", SceneAspect.Resolution)]
    public class Wedge32WheelUiControl :
        InfinityChallengeWheelUiControlBase
    {
        /// <summary>
        /// Parent of all 32 wedges; wedge lookups search only beneath it.
        /// </summary>
        protected ControlNode _wheel;
        /// <summary>
        /// Sound node driven only through its state machine, with the init and play events.
        /// </summary>
        protected ControlNode _wheelSound;
        /// <summary>
        /// Each wedge node is read for its angle; wedge_n maps to segment key n.
        /// </summary>
        protected ControlNode _wedge_1;
        protected ControlNode _wedge_2;
        protected ControlNode _wedge_3;
        protected ControlNode _wedge_4;
        protected ControlNode _wedge_5;
        protected ControlNode _wedge_6;
        protected ControlNode _wedge_7;
        protected ControlNode _wedge_8;
        protected ControlNode _wedge_9;
        protected ControlNode _wedge_10;
        protected ControlNode _wedge_11;
        protected ControlNode _wedge_12;
        protected ControlNode _wedge_13;
        protected ControlNode _wedge_14;
        protected ControlNode _wedge_15;
        protected ControlNode _wedge_16;
        protected ControlNode _wedge_17;
        protected ControlNode _wedge_18;
        protected ControlNode _wedge_19;
        protected ControlNode _wedge_20;
        protected ControlNode _wedge_21;
        protected ControlNode _wedge_22;
        protected ControlNode _wedge_23;
        protected ControlNode _wedge_24;
        protected ControlNode _wedge_25;
        protected ControlNode _wedge_26;
        protected ControlNode _wedge_27;
        protected ControlNode _wedge_28;
        protected ControlNode _wedge_29;
        protected ControlNode _wedge_30;
        protected ControlNode _wedge_31;
        protected ControlNode _wedge_32;

        /// <summary>
        /// The control itself serves as its root node.
        /// </summary>
        public override Evtero.Scene.V3.AbstractNode RootNode => this;

        /// <summary>
        /// Created once per instance and filled only by AddSegments; because Dictionary.Add throws
        /// ArgumentException on an existing key, a second AddSegments call on the same instance
        /// would throw at key 1.
        /// </summary>
        protected override IDictionary<int, float> SegmentAngle { get; set; } = new Dictionary<int, float>();

        public Wedge32WheelUiControl(Evtero.Scene.V3.AbstractNode node) : base(node)
        {
        }

        /// <summary>
        /// Keys are 1-based and follow the wedge numbering: key 1 holds wedge_1's angle and key 32
        /// holds wedge_32's, giving exactly 32 entries with no gaps.
        /// </summary>
        protected override void AddSegments()
        {
            SegmentAngle.Add(1, _wedge_1.TransformModel.Angle);
            SegmentAngle.Add(2, _wedge_2.TransformModel.Angle);
            SegmentAngle.Add(3, _wedge_3.TransformModel.Angle);
            SegmentAngle.Add(4, _wedge_4.TransformModel.Angle);
            SegmentAngle.Add(5, _wedge_5.TransformModel.Angle);
            SegmentAngle.Add(6, _wedge_6.TransformModel.Angle);
            SegmentAngle.Add(7, _wedge_7.TransformModel.Angle);
            SegmentAngle.Add(8, _wedge_8.TransformModel.Angle);
            SegmentAngle.Add(9, _wedge_9.TransformModel.Angle);
            SegmentAngle.Add(10, _wedge_10.TransformModel.Angle);
            SegmentAngle.Add(11, _wedge_11.TransformModel.Angle);
            SegmentAngle.Add(12, _wedge_12.TransformModel.Angle);
            SegmentAngle.Add(13, _wedge_13.TransformModel.Angle);
            SegmentAngle.Add(14, _wedge_14.TransformModel.Angle);
            SegmentAngle.Add(15, _wedge_15.TransformModel.Angle);
            SegmentAngle.Add(16, _wedge_16.TransformModel.Angle);
            SegmentAngle.Add(17, _wedge_17.TransformModel.Angle);
            SegmentAngle.Add(18, _wedge_18.TransformModel.Angle);
            SegmentAngle.Add(19, _wedge_19.TransformModel.Angle);
            SegmentAngle.Add(20, _wedge_20.TransformModel.Angle);
            SegmentAngle.Add(21, _wedge_21.TransformModel.Angle);
            SegmentAngle.Add(22, _wedge_22.TransformModel.Angle);
            SegmentAngle.Add(23, _wedge_23.TransformModel.Angle);
            SegmentAngle.Add(24, _wedge_24.TransformModel.Angle);
            SegmentAngle.Add(25, _wedge_25.TransformModel.Angle);
            SegmentAngle.Add(26, _wedge_26.TransformModel.Angle);
            SegmentAngle.Add(27, _wedge_27.TransformModel.Angle);
            SegmentAngle.Add(28, _wedge_28.TransformModel.Angle);
            SegmentAngle.Add(29, _wedge_29.TransformModel.Angle);
            SegmentAngle.Add(30, _wedge_30.TransformModel.Angle);
            SegmentAngle.Add(31, _wedge_31.TransformModel.Angle);
            SegmentAngle.Add(32, _wedge_32.TransformModel.Angle);
        }

        /// <summary>
        /// Only the play event is sent here; returning the sound to init is left to
        /// WheelSound_Init, which this class does not call itself.
        /// </summary>
        protected override void PlayWheelSound()
        {
            WheelSound_Play();
        }

        //<<<-- mono block of userCode : "InfinityChallengeBoardWheel" ->>>
        public void WheelSound_Init()
        {
            _wheelSound.StateMachine.SendEvent("init");
        }

        /// <summary>
        /// The name of the static class containing all states of the `WheelSound` StateMachine.
        /// </summary>
        public static class States
        {
            /// <summary>
            /// The `init` state.
            /// </summary>
            public const string Init = "init";
            /// <summary>
            /// The `play` state.
            /// </summary>
            public const string Play = "play";
        }

        /// <summary>
        /// Both sound methods send literal event names that match the States constants Init and
        /// Play.
        /// </summary>
        public void WheelSound_Play()
        {
            _wheelSound.StateMachine.SendEvent("play");
        }

        protected override void InitializeComponents()
        {
            // The wheel and the sound node are both searched from the scene root, so the sound
            // node need not sit under the wheel.
            _wheel = _sceneObject.FindById<ControlNode>("wheel");
            _wheelSound = _sceneObject.FindById<ControlNode>("wheelSound");
            // Wedges are looked up under _wheel, which has to be assigned first, as it is on the
            // lines above.
            _wedge_1 = _wheel.FindById<ControlNode>("wedge_1");
            _wedge_2 = _wheel.FindById<ControlNode>("wedge_2");
            _wedge_3 = _wheel.FindById<ControlNode>("wedge_3");
            _wedge_4 = _wheel.FindById<ControlNode>("wedge_4");
            _wedge_5 = _wheel.FindById<ControlNode>("wedge_5");
            _wedge_6 = _wheel.FindById<ControlNode>("wedge_6");
            _wedge_7 = _wheel.FindById<ControlNode>("wedge_7");
            _wedge_8 = _wheel.FindById<ControlNode>("wedge_8");
            _wedge_9 = _wheel.FindById<ControlNode>("wedge_9");
            _wedge_10 = _wheel.FindById<ControlNode>("wedge_10");
            _wedge_11 = _wheel.FindById<ControlNode>("wedge_11");
            _wedge_12 = _wheel.FindById<ControlNode>("wedge_12");
            _wedge_13 = _wheel.FindById<ControlNode>("wedge_13");
            _wedge_14 = _wheel.FindById<ControlNode>("wedge_14");
            _wedge_15 = _wheel.FindById<ControlNode>("wedge_15");
            _wedge_16 = _wheel.FindById<ControlNode>("wedge_16");
            _wedge_17 = _wheel.FindById<ControlNode>("wedge_17");
            _wedge_18 = _wheel.FindById<ControlNode>("wedge_18");
            _wedge_19 = _wheel.FindById<ControlNode>("wedge_19");
            _wedge_20 = _wheel.FindById<ControlNode>("wedge_20");
            _wedge_21 = _wheel.FindById<ControlNode>("wedge_21");
            _wedge_22 = _wheel.FindById<ControlNode>("wedge_22");
            _wedge_23 = _wheel.FindById<ControlNode>("wedge_23");
            _wedge_24 = _wheel.FindById<ControlNode>("wedge_24");
            _wedge_25 = _wheel.FindById<ControlNode>("wedge_25");
            _wedge_26 = _wheel.FindById<ControlNode>("wedge_26");
            _wedge_27 = _wheel.FindById<ControlNode>("wedge_27");
            _wedge_28 = _wheel.FindById<ControlNode>("wedge_28");
            _wedge_29 = _wheel.FindById<ControlNode>("wedge_29");
            _wedge_30 = _wheel.FindById<ControlNode>("wedge_30");
            _wedge_31 = _wheel.FindById<ControlNode>("wedge_31");
            _wedge_32 = _wheel.FindById<ControlNode>("wedge_32");

            // The base initialization runs only after every wedge field is set.
            base.InitializeComponents();
        }
        //<<<-- mono block of userCode end -->>>
    }
}
