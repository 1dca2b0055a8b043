/*
 * Shows a feature's lobby button whose look is driven by two scene state machines, one on the
 * button node and one on a separate states node. InitializeComponents resolves both nodes and the
 * two text nodes beneath them. The public setters then either write text or send one fixed event
 * string from States to the states node. The Set*State methods are thin wrappers over the
 * PetStates_* event senders.
 */
using System;
using ZALVETIA.Common.UI.UserInterface.Lobby.Items;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Renderers;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Pet
{
    [SceneResource("FeaturesIcons/PetIcon/scenePetBtn.object")]
    public class PetLobbyButton : UiControl, IFeatureLobbyButton
    {
        #region Public Properties

        /// <summary>
        /// Exposes the control itself as the container node that IFeatureLobbyButton asks for.
        /// </summary>
        public ContainerNode Node => this;

        public ButtonNode Button => _petBtn;

        #endregion

        #region Protected Fields

        protected ButtonNode _petBtn;

        protected ControlNode _petStates;

        protected BitmapTextNode _petLevelText;

        protected BitmapTextNode _timerText;

        #endregion
        #region Constructors

        public PetLobbyButton(AbstractNode rootNode) : base(rootNode)
        {
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Replaces the timer text once per call using the ToTimeString extension; nothing here
        /// ticks, so the caller must call again each time the countdown should change.
        /// </summary>
        public void SetTimer(TimeSpan timeSpan)
        {
            _timerText.TextLineRenderer.Text = timeSpan.ToTimeString();
        }

        /// <summary>
        /// Writes the level as plain digits, e.g. 12 gives "12", into the text node that lives
        /// under the button node, not under the states node.
        /// </summary>
        public void SetClubLevel(int userLevel)
        {
            _petLevelText.TextLineRenderer.Text = userLevel.ToString();
        }

        /// <summary>
        /// Each Set*State method forwards to exactly one PetStates_* helper, so the states node's
        /// state machine decides what each state looks like.
        /// </summary>
        public void SetLoadingState()
        {
            PetStates_Loading();
        }

        /// <summary>
        /// Ready is sent as the "active" event.
        /// </summary>
        public void SetReadyState()
        {
            PetStates_Active();
        }

        public void SetCompleteState()
        {
            PetStates_Completed();
        }

        public void SetMaintenanceState()
        {
            PetStates_Maintenance();
        }

        /// <summary>
        /// Locked is sent as the "disabled" event; there is no separate locked event.
        /// </summary>
        public void SetLockedState()
        {
            PetStates_Disabled();
        }
        #endregion
        #region Private Methods
        #region StatesMethods

        #region _petBtn
        /// <summary>
        /// Hover and up events go to the button's own state machine; none of the Set*State methods
        /// use these three.
        /// </summary>
        public void PetBtn_NoSoundHover()
        {
            _petBtn.StateMachine.SendEvent(States.NoSoundHover);
        }

        public void PetBtn_YesSoundHover()
        {
            _petBtn.StateMachine.SendEvent(States.YesSoundHover);
        }

        public void PetBtn_Up()
        {
            _petBtn.StateMachine.SendEvent(States.Up);
        }

        #endregion _petBtn

        #region _petStates
        public void PetStates_Loading()
        {
            _petStates.StateMachine.SendEvent(States.Loading);
        }

        public void PetStates_Disabled()
        {
            _petStates.StateMachine.SendEvent(States.Disabled);
        }

        public void PetStates_Active()
        {
            _petStates.StateMachine.SendEvent(States.Active);
        }

        public void PetStates_Completed()
        {
            _petStates.StateMachine.SendEvent(States.Completed);
        }

        public void PetStates_Maintenance()
        {
            _petStates.StateMachine.SendEvent(States.Maintenance);
        }


        #endregion _petStates

        #endregion StatesMethods

        #endregion Private Methods
        #region Protected Methods

        /// <summary>
        /// The text nodes are searched inside their parent nodes rather than the whole scene
        /// object, so _petBtn and _petStates must be assigned before them. All four fields are set
        /// before base.InitializeComponents runs.
        /// </summary>
        protected override void InitializeComponents()
        {
            _petBtn = _sceneObject.FindById<ButtonNode>("petBtn");
            _petStates = _sceneObject.FindById<ControlNode>("petStates");
            _petLevelText = _petBtn.FindById<BitmapTextNode>("petLevelText");
            _timerText = _petStates.FindById<BitmapTextNode>("timerText");
            base.InitializeComponents();
        }
        #endregion

        #region Public Nested Types

        /// <summary>
        /// These strings are the exact values passed to SendEvent, so renaming one changes which
        /// event the scene's state machines receive.
        /// </summary>
        public static class States
        {
            public const string NoSoundHover = "noSoundHover";
            public const string YesSoundHover = "yesSoundHover";
            public const string Up = "up";
            public const string Loading = "loading";
            public const string Disabled = "disabled";
            public const string Active = "active";
            public const string Completed = "completed";
            public const string Maintenance = "maintenance";
        }
        #endregion
    }
}
