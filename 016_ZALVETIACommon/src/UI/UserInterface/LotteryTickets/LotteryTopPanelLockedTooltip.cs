/*
 * Wraps a locked-state tooltip scene whose one animated node, LotteryTooltip, is driven by state
 * machine events. ShowAsync posts the show event and returns a task to await. The two synchronous
 * methods only send events. All three need InitializeComponents to have set the node first.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.LotteryTickets
{
    [SceneResource("Lottery/TopPanelTooltip/LockedTooltip.object")]
    public class LotteryTopPanelLockedTooltip : UiControl
    {
        protected ControlNode _lotteryTooltip;
        public LotteryTopPanelLockedTooltip(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        public Task ShowAsync()
        {
            return _lotteryTooltip.PostStateMachineEventAsync(States.Show);
        }

        public void LotteryTooltip_Default()
        {
            _lotteryTooltip.StateMachine.SendEvent(States.Default);
        }

        public void LotteryTooltip_Show()
        {
            _lotteryTooltip.StateMachine.SendEvent(States.Show);
        }

        protected override void InitializeComponents()
        {
            _lotteryTooltip = _sceneObject.FindById<ControlNode>("LotteryTooltip");
            base.InitializeComponents();
        }

        /// <summary>
        /// These are the event names passed to the tooltip's state machine. Renaming one here
        /// changes which event the scene receives.
        /// </summary>
        public static class States
        {
            public const string Default = "default";
            public const string Show = "show";
        }
    }
}
