/*
 * Wraps the group page background scene object, loaded from the resource path in the attribute,
 * exposing its color-corrected holder node and driving its state machine with three named events.
 * The state methods and BackgroundHolder rely on the nodes looked up in InitializeComponents;
 * before that runs both fields are null. ShowIntroAnimation simply sends the show event.
 */
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.GroupPages;
using Slots.Common.Scene.Resources;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.RomanRiddle.GroupPages
{
    [DynamicSceneResource("{RomanRiddle}/GroupPages/groupBackground.object")]
    public class DynamicGroupPageBackgroundUiControl : UiControl, IAlbumGroupBackgroundUiControl
    {
        /// <summary>
        /// Event strings passed to SendEvent by the three BackgroundStates methods.
        /// </summary>
        public static class States
        {
            public const string Static = "static";
            public const string Show = "show";
            public const string Hide = "hide";
        }

        #region Declaration

        protected ControlNode _backgroundStates;
        protected ColorCorrectionNode _groupBgHolder;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the control itself, not the separate scene object searched in
        /// InitializeComponents.
        /// </summary>
        public AbstractNode Scene => this;

        public ContainerNode BackgroundHolder => _groupBgHolder;

        #endregion

        public DynamicGroupPageBackgroundUiControl(AbstractNode rootNode) : base(rootNode)
        {

        }

        public void ShowIntroAnimation()
        {
            BackgroundStates_Show();
        }

        public void BackgroundStates_Static()
        {
            _backgroundStates.StateMachine.SendEvent(States.Static);
        }

        public void BackgroundStates_Show()
        {
            _backgroundStates.StateMachine.SendEvent(States.Show);
        }

        public void BackgroundStates_Hide()
        {
            _backgroundStates.StateMachine.SendEvent(States.Hide);
        }

        protected override void InitializeComponents()
        {
            _backgroundStates = _sceneObject.FindById<ControlNode>("backgroundStates");
            // GroupBgHolder is searched only under backgroundStates, not the whole scene object,
            // so it has to sit beneath that node.
            _groupBgHolder = ((AbstractNode)_backgroundStates).FindById<ColorCorrectionNode>("GroupBgHolder");

            base.InitializeComponents();
        }
    }
}
