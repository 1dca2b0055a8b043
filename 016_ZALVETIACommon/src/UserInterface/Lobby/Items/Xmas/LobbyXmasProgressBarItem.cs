/*
 * Wraps a holiday progress bar whose root ProgrMask holds a Mask progress bar node and a sleigh
 * control with point and deer children. InitializeComponents resolves them top-down, each lookup
 * scoped to the node found before it, and Container exposes ProgrMask. The Sleigh methods send
 * hide, show, start or stop to the sleigh's state machine; nothing here changes the mask's value.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;


namespace ZALVETIA.Common.UserInterface.Lobby.Items.Xmas
{
    [NotUniquePerMoment(6)]
    [SceneResource("Lobby/sceneProgressBar.object")]
    public class LobbyXmasProgressBarItem : LobbyUiControl
    {
        protected ControlNode _progrMask;
        protected ProgressBarNode _mask;
        protected ControlNode _sleigh;
        protected ContainerNode _point;
        protected ContainerNode _deer;
        protected ContainerNode _deerDeer;

        public override AbstractNode Container
        {
            get { return _progrMask; }
        }

        public static class States
        {
            public const string Hide = "hide";
            public const string Show = "show";
            public const string Start = "start";
            public const string Stop = "stop";
        }

        public LobbyXmasProgressBarItem(AbstractNode root) : base(root)
        {
        }

        public void Sleigh_Hide()
        {
            _sleigh.StateMachine.SendEvent(States.Hide);
        }
        public void Sleigh_Show()
        {
            _sleigh.StateMachine.SendEvent(States.Show);
        }
        public void Sleigh_Start()
        {
            _sleigh.StateMachine.SendEvent(States.Start);
        }
        public void Sleigh_Stop()
        {
            _sleigh.StateMachine.SendEvent(States.Stop);
        }

        protected override void InitializeComponents()
        {
            _progrMask = _sceneObject.FindById<ControlNode>("ProgrMask");
            _mask = _progrMask.FindById<ProgressBarNode>("Mask");
            _sleigh = _progrMask.FindById<ControlNode>("Sleigh");
            _point = _sleigh.FindById<ContainerNode>("Point");
            _deer = _sleigh.FindById<ContainerNode>("Deer");
            // Looks for a second node, also named Deer, inside the first one, so the two fields
            // hold the nested pair.
            _deerDeer = _deer.FindById<ContainerNode>("Deer");

            base.InitializeComponents();
        }
    }
}
