/*
 * Wraps the album tooltip scene object: it finds the albumTooltip node and drives it by sending
 * init, show or hide event names to that node's state machine. Show and Hide call
 * AlbumTooltip_Show and AlbumTooltip_Hide, so both pairs of entry points send the same events. The
 * node fields are set only in InitializeComponents and stay null until then, so every state method
 * depends on that having run first.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Scene.V3.Layout;
using Evtero.Fsm;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame
{
    [DynamicSceneResource("{FourKingdoms}/Album/albumTooltip.object")]
    public class AlbumMiniGameTooltipUiControl : UiControl
    {
        protected ControlNode _albumTooltip;
        protected ControlNode _content;

        public AlbumMiniGameTooltipUiControl(AbstractNode rootNode) : base(rootNode) { }

        public void Show()
        {
            AlbumTooltip_Show();
        }

        public void Hide()
        {
            AlbumTooltip_Hide();
        }

        public void AlbumTooltip_Init()
        {
            _albumTooltip.StateMachine.SendEvent(States.Init);
        }

        public void AlbumTooltip_Show()
        {
            _albumTooltip.StateMachine.SendEvent(States.Show);
        }

        public void AlbumTooltip_Hide()
        {
            _albumTooltip.StateMachine.SendEvent(States.Hide);
        }

        public static class States
        {
            public const string Init = "init";
            public const string Show = "show";
            public const string Hide = "hide";
        }

        protected override void InitializeComponents()
        {
            // _content is searched under _albumTooltip rather than the scene root, so the outer
            // node must be resolved first.
            _albumTooltip = _sceneObject.FindById<ControlNode>("albumTooltip");
            _content = _albumTooltip.FindById<ControlNode>("content");

            base.InitializeComponents();
        }
    }
}
