/*
 * Wraps a tooltip scene object and controls it only by sending named events to the state machine
 * of its infoTooltip node. Show and Hide are shorthands for InfoTooltip_Show and InfoTooltip_Hide.
 * InitializeComponents must resolve that node before any of these methods is called.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Album
{
    [DynamicSceneResource("{FourKingdoms}/Album/infoTooltip.object")]
    public class AlbumInfoTooltipUiControl : UiControl
    {
        /// <summary>
        /// Event names passed to the tooltip state machine by the InfoTooltip_ methods below.
        /// </summary>
        public static class States
        {
            public const string Init = "init";
            public const string Show = "show";
            public const string ShowWithDelay = "showWithDelay";
            public const string Hide = "hide";
        }

        protected ControlNode _infoTooltip;

        public AlbumInfoTooltipUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        public void Show()
        {
            InfoTooltip_Show();
        }

        public void Hide()
        {
            InfoTooltip_Hide();
        }


        public void InfoTooltip_Init()
        {
            _infoTooltip.StateMachine.SendEvent(States.Init);
        }

        public void InfoTooltip_Show()
        {
            _infoTooltip.StateMachine.SendEvent(States.Show);
        }

        public void InfoTooltip_ShowWithDelay()
        {
            _infoTooltip.StateMachine.SendEvent(States.ShowWithDelay);
        }

        public void InfoTooltip_Hide()
        {
            _infoTooltip.StateMachine.SendEvent(States.Hide);
        }

        protected override void InitializeComponents()
        {
            // The node is looked up before the base call, so the field is already set when base
            // initialization continues.
            _infoTooltip = _sceneObject.FindById<ControlNode>("infoTooltip");
            base.InitializeComponents();
        }
    }
}
