namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel.UiControl
{
    using System.Collections.Generic;
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Slots.Common.Scene.Resources;

    /// <summary>
    /// Binds to a 16-wedge wheel scene (wedge_1 to wedge_16 under its wheel node) and gives each
    /// wedge's angle to the base class, keyed 1 to 16, as the 32-wedge wheel does.
    /// </summary>
    [SceneResource("InfinityCommon/BoardCommon/sceneWheel16.object", SceneAspect.Resolution)]
    public class Wedge16WheelUiControl : InfinityChallengeWheelUiControlBase
    {
        /// <summary>
        /// The wedges the scene holds; the 22-wedge wheel is this one with more.
        /// </summary>
        protected virtual int WedgeCount => 16;

        protected ControlNode _wheel;
        protected ControlNode _wheelSound;
        protected readonly List<ControlNode> _wedges = new List<ControlNode>();

        public override AbstractNode RootNode => this;

        protected override IDictionary<int, float> SegmentAngle { get; set; } = new Dictionary<int, float>();

        public Wedge16WheelUiControl(AbstractNode node) : base(node)
        {
        }

        protected override void AddSegments()
        {
            for (int i = 1; i <= WedgeCount; i++)
            {
                SegmentAngle.Add(i, _wedges[i - 1].TransformModel.Angle);
            }
        }

        protected override void PlayWheelSound()
        {
            _wheelSound.StateMachine.SendEvent("play");
        }

        protected override void InitializeComponents()
        {
            _wheel = _sceneObject.FindById<ControlNode>("wheel");
            _wheelSound = _sceneObject.FindById<ControlNode>("wheelSound");
            for (int i = 1; i <= WedgeCount; i++)
            {
                _wedges.Add(_wheel.FindById<ControlNode>("wedge_" + i));
            }
            base.InitializeComponents();
        }
    }
}
