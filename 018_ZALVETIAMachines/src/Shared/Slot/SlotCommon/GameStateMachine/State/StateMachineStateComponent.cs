using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State
{
    /// <summary>
    /// Joins the state controllers the machine's modules register to the states of its game
    /// state machine once that is made (the machine's scope, which made them, lets them go with the machine).
    /// </summary>
    public class StateMachineStateComponent : SlotComponent
    {
        private readonly IEnumerable<IStateMachineStateController> _controllers;
        private readonly IStateMachineStateHolder _states;

        public StateMachineStateComponent(IEnumerable<IStateMachineStateController> controllers, IStateMachineStateHolder states)
        {
            _controllers = controllers;
            _states = states;
        }

        public override void Initialize()
        {
            base.Initialize();
            foreach (var controller in _controllers)
            {
                controller.Attach(_states);
            }
        }
    }
}
