/*
 * Drives a burning spot scene object whose control node has a default and a fire state. BurnAsync
 * posts the fire event, passes the caller's cancellation token along with it and returns that
 * task. The two public event methods send their events without any task or token. The node exists
 * only after InitializeComponents has run.
 */
using System.Threading;
using System.Threading.Tasks;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Evtero.Ext;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.Model.DragonRun.Tiles
{
    [SceneResource("DragonRun/TimePressureGame/burningSpot.object", SceneAspect.Portrait)]
    [NotUniquePerMoment(3)]
    public class DragonRunBurningSpotUiControl : UiControl
    {
        protected ControlNode _burning;

        public DragonRunBurningSpotUiControl(AbstractNode root)
            : base(root)
        {
        }

        public Task BurnAsync(CancellationToken token)
        {
            return _burning.PostStateMachineEventAsync(States.Fire, token);
        }

        public static class States
        {
            public const string Default = "default";

            public const string Fire = "fire";
        }

        public void Burning_Default()
        {
            _burning.StateMachine.SendEvent(States.Default);
        }

        public void Burning_Fire()
        {
            _burning.StateMachine.SendEvent(States.Fire);
        }

        protected override void InitializeComponents()
        {
            _burning = _sceneObject.FindById<ControlNode>("burning");

            base.InitializeComponents();
        }
    }
}
