/*
 * Wraps the small milestone sack reward icon, whose control node switches between default and
 * reward states. AnimateAsync posts the reward event and returns the resulting task, which
 * TileUiControl passes on to its caller for MILESTONE_SACK tiles. The ControlRewards_ methods send
 * the same events without waiting. InitializeComponents must have run before any of these.
 */
using System.Threading.Tasks;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.DragonRun.Tiles
{
    [SceneResource("DragonRun/Boards/smallReward.object", SceneAspect.Portrait)]
    public class MilestoneSackRewardIconUiControl : UiControl
    {
        protected ControlNode _controlRewards;

        public MilestoneSackRewardIconUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        public Task AnimateAsync()
        {
            return _controlRewards.PostStateMachineEventAsync(States.Reward);
        }

        public static class States
        {
            public const string Default = "default";

            public const string Reward = "reward";
        }

        public void ControlRewards_Default()
        {
            _controlRewards.StateMachine.SendEvent(States.Default);
        }

        public void ControlRewards_Reward()
        {
            _controlRewards.StateMachine.SendEvent(States.Reward);
        }

        protected override void InitializeComponents()
        {
            _controlRewards = _sceneObject.FindById<ControlNode>("controlRewards");

            base.InitializeComponents();
        }
    }
}
