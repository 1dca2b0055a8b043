/*
 * Wraps the dragon-fire scene object and moves its state machine between a default and a fire
 * state, either through the task returned by FireAsync or by sending the event directly.
 */
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.Model.DragonRun.Dragon
{
    [SceneResource("DragonRun/Dragon/dragonFire.object")]
    public class DragonRunFireUiControl : UiControl
    {
        protected ControlNode _dragonFire;

        public DragonRunFireUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        public Task FireAsync(CancellationToken cancellationToken)
        {
            return _dragonFire.PostStateMachineEventAsync(States.Fire, cancellationToken);
        }

        public void DragonFire_Default()
        {
            _dragonFire.StateMachine.SendEvent(States.Default);
        }

        public void DragonFire_Fire()
        {
            _dragonFire.StateMachine.SendEvent(States.Fire);
        }

        /// <summary>
        /// The dragonFire node is resolved before the base initialisation and stays null until
        /// then, and every other method here uses it.
        /// </summary>
        protected override void InitializeComponents()
        {
            _dragonFire = _sceneObject.FindById<ControlNode>("dragonFire");
            base.InitializeComponents();
        }

        /// <summary>
        /// These strings are the event names sent to the node's state machine.
        /// </summary>
        public static class States
        {
            public const string Default = "default";

            public const string Fire = "fire";
        }
    }
}
