using System.Threading;
using Evtero.Fsm;
using ZALVETIA.Machines.Core.Actions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine
{
    /// <summary>
    /// Runs a worker as the enter action of one state of the game state machine (found by its id):
    /// the state's entering is done when the worker is, and the state gets a fresh run for its next
    /// entering once it is left; a worker still running stops when the controller is let go.
    /// </summary>
    public class WorkerStateMachineController : IStateMachineStateController
    {
        private readonly IWorker _worker;
        private readonly string _stateId;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private BaseState _state;

        public WorkerStateMachineController(IWorker worker, string stateId)
        {
            _worker = worker;
            _stateId = stateId;
        }

        public void Attach(IStateMachineStateHolder states)
        {
            _state = states.GetState(_stateId);
            Renew();
            _state.Exited += Renew;
        }

        private void Renew()
        {
            _state.EnterAction = new LazyTaskAction(_worker.DoWorkAsync, _cancellation.Token);
        }

        public void Dispose()
        {
            if (_state != null)
            {
                _state.Exited -= Renew;
            }

            _cancellation.Cancel();
            _cancellation.Dispose();
        }
    }
}
