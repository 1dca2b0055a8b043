/*
 * Slot component that holds the game state machine and the scatter execution controller. Its
 * handler starts the scatter sequence when an event arrives.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using Evtero.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic
{
    public class Slot409ScatterExecutionComponent : SlotComponent
    {
        private readonly IGameStateMachine<SpinResponse> _stm;
        private readonly Slot409ScatterExecutionController _scatterExecutionController;

        public Slot409ScatterExecutionComponent(IGameStateMachine<SpinResponse> stm, Slot409ScatterExecutionController scatterExecutionController)
        {
            _stm = stm;
            _scatterExecutionController = scatterExecutionController;
        }

        /// <summary>
        /// Ignores the event's contents and starts the sequence without waiting for it to finish.
        /// </summary>
        private void ExecuteScatProcess(Event e)
        {
            _scatterExecutionController.ExecuteScatProcess();
        }
    }
}
