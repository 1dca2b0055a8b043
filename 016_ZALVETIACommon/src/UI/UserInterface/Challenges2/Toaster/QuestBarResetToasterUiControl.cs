/*
 * Controls the toaster that signals a quest bar reset, through a state machine with show and hide
 * states. ShowAsync posts the show event and returns a task the caller can await or cancel.
 * ToasterStates_Show and ToasterStates_Hide send the same events without waiting.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2.Toaster
{
    [DynamicSceneResource("QuestCenter/BingeResetIndication/toaster{Landscape}.object")]
    public class QuestBarResetToasterUiControl: UiControl
    {
        #region Field & Properties

        protected ControlNode _toasterStates;
        protected ContainerNode _toaster;

        /// <summary>
        /// The task comes straight from PostStateMachineEventAsync and is passed on as is; the
        /// token is handed through unchanged, so cancellation is handled by that call.
        /// </summary>
        public Task ShowAsync(CancellationToken token)
        {
            return _toasterStates.PostStateMachineEventAsync("show", token);
        }
        #endregion

        #region Overrides

        public QuestBarResetToasterUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }
        #endregion

        #region States

        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";
        }

        public void ToasterStates_Show()
        {
            _toasterStates.StateMachine.SendEvent("show");
        }

        public void ToasterStates_Hide()
        {
            _toasterStates.StateMachine.SendEvent("hide");
        }

        #endregion

        protected override void InitializeComponents()
        {
            // The toaster container is searched inside the state node, not from the scene root.
            _toasterStates = _sceneObject.FindById<ControlNode>("toasterStates");
            _toaster = _toasterStates.FindById<ContainerNode>("toaster");
            base.InitializeComponents();
        }
    }
}
