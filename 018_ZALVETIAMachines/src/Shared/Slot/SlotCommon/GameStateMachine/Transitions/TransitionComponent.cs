using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions
{
    /// <summary>
    /// Joins the transition controllers the machine's modules register to the transitions of its game
    /// state machine once that is made (the machine's scope, which made them, lets them go with the machine).
    /// </summary>
    public class TransitionComponent : SlotComponent
    {
        private readonly IEnumerable<ITransitionController> _controllers;
        private readonly IStateMachineTransitionHolder _transitions;

        public TransitionComponent(IEnumerable<ITransitionController> controllers, IStateMachineTransitionHolder transitions)
        {
            _controllers = controllers;
            _transitions = transitions;
        }

        public override void Initialize()
        {
            base.Initialize();
            foreach (var controller in _controllers)
            {
                controller.Attach(_transitions);
            }
        }
    }
}
