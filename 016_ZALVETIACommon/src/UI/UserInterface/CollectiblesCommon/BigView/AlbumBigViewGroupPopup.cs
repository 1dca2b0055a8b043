/*
 * Shows an album group in a landscape big-view popup. InitializeComponents looks up every scene
 * node by id, and it must run before any other member is used, because the fields are empty until
 * then. The base class gets the holder node through GetBigViewHolder. The group name and
 * description setters write text nodes that live inside the background state node. Visual changes
 * are made by sending named events from States to each node's state machine.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.BigView
{
    using JetBrains.Annotations;
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Widgets;
    using Slots.Common.Scene.Resources;

    /// <summary>
    /// The scene object named here must contain every node id that InitializeComponents looks up.
    /// </summary>
    [DynamicSceneResource("{LantavexShow}/BigView/bigViewGroup.object")]
    public class AlbumBigViewGroupPopup : BaseAlbumBigViewGroupPopup
    {
        [NotNull] protected ControlNode _ratingBgStates;
        [NotNull] protected ControlNode _bgStates;
        [NotNull] protected ControlNode _groupIconsHolder;
        [NotNull] protected ButtonNode _closeBtn;
        [NotNull] protected MultilineBitmapTextNode _groupDescription;
        [NotNull] protected BitmapTextNode _groupName;
        [NotNull] protected ControlNode _bigViewHolder;

        public override ZALVETIA.Common.UserInterface.Popups.OrientationInPortrait OrientationInPortrait =>
            ZALVETIA.Common.UserInterface.Popups.OrientationInPortrait.Landscape;

        public AlbumBigViewGroupPopup(ContainerNode node) : base(node)
        {
        }

        /// <summary>
        /// Returns the node found under groupIconsHolder. It stays null until InitializeComponents
        /// has run.
        /// </summary>
        protected override ContainerNode GetBigViewHolder()
        {
            return _bigViewHolder;
        }

        public override void SetGroupName(string name)
        {
            _groupName.TextRenderer.Text = name;
        }

        public override void SetGroupDescription(string description)
        {
            _groupDescription.TextRenderer.Text = description;
        }

        /// <summary>
        /// Hiding the character switches the same background state node that holds the name and
        /// description texts.
        /// </summary>
        public override void SetHiddenCharacterState()
        {
            BgStates_HidenCharacter();
        }

        /// <summary>
        /// Each state method sends one event string from States to its node's state machine. Each
        /// string must match a state name in the scene object.
        /// </summary>
        public void RatingBgStates_3StarsBg() { _ratingBgStates.StateMachine.SendEvent(States.N3StarsBg); }

        public void RatingBgStates_4StarsBg() { _ratingBgStates.StateMachine.SendEvent(States.N4StarsBg); }

        public void RatingBgStates_5StarsBg() { _ratingBgStates.StateMachine.SendEvent(States.N5StarsBg); }

        public void BgStates_ShowCharacter() { _bgStates.StateMachine.SendEvent(States.ShowCharacter); }

        public void BgStates_HidenCharacter() { _bgStates.StateMachine.SendEvent(States.HidenCharacter); }

        public void CloseBtn_Up() { _closeBtn.StateMachine.SendEvent(States.Up); }

        #region Scene

        /// <summary>
        /// Top-level nodes are looked up in the scene object first, and children are then searched
        /// inside them. So _bgStates and _groupIconsHolder must be set before the lookups that use
        /// them, and all fields are set before the base initialization runs.
        /// </summary>
        protected override void InitializeComponents()
        {
            _ratingBgStates = _sceneObject.FindById<ControlNode>("ratingBgStates");
            _bgStates = _sceneObject.FindById<ControlNode>("bgStates");
            _groupIconsHolder = _sceneObject.FindById<ControlNode>("groupIconsHolder");
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");
            _groupDescription = _bgStates.FindById<MultilineBitmapTextNode>("groupDescription");
            _groupName = _bgStates.FindById<BitmapTextNode>("groupName");
            _bigViewHolder = _groupIconsHolder.FindById<ControlNode>("bigViewHolder");

            base.InitializeComponents();
        }

        /// <summary>
        /// Event names that start with a digit get an N prefix, because C# identifiers cannot begin
        /// with a digit.
        /// </summary>
        public static class States
        {
            public const string N3StarsBg = "3StarsBg";
            public const string N4StarsBg = "4StarsBg";
            public const string N5StarsBg = "5StarsBg";
            public const string ShowCharacter = "showCharacter";
            public const string HidenCharacter = "hidenCharacter";
            public const string Up = "up";
        }

        #endregion
    }
}
