/*
 * Wraps a shield defense scene object whose single control node switches between a default and a
 * defense state. ShowDefenseAsync posts the defense event and returns the resulting task for the
 * caller to await. Defense_Default and Defense_Defense send their events without returning
 * anything to wait on. All of them need InitializeComponents to have found the node first.
 */
using System.Threading.Tasks;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.DragonRun.Popups
{
    [SceneResource("DragonRun/TimePressureGame/defenseShield.object", SceneAspect.Portrait)]
    public class DragonRunShieldDefenseUiControl : UiControl
    {
        protected ControlNode _defense;

        public DragonRunShieldDefenseUiControl(ContainerNode node)
            : base(node)
        {
        }

        public Task ShowDefenseAsync()
        {
            return _defense.PostStateMachineEventAsync(States.Defense);
        }

        public static class States
        {
            public const string Default = "default";

            public const string Defense = "defense";
        }

        public void Defense_Default()
        {
            _defense.StateMachine.SendEvent(States.Default);
        }

        public void Defense_Defense()
        {
            _defense.StateMachine.SendEvent(States.Defense);
        }

        protected override void InitializeComponents()
        {
            _defense = _sceneObject.FindById<ControlNode>("defense");

            base.InitializeComponents();
        }
    }
}
