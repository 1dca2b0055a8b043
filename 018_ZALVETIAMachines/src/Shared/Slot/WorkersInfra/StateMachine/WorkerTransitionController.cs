using System.Threading;
using Evtero.Fsm;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Core.Actions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine
{
    /// <summary>
    /// Runs a worker as the action of one transition of the game state machine (found by its index):
    /// the transition is over when the worker is, and gets a fresh run for its next time once it has
    /// finished or been interrupted; a worker still running stops when the controller is let go. The stage holder is the modules' to hand in; nothing here reads it.
    /// </summary>
    public class WorkerTransitionController : ITransitionController
    {
        private readonly IWorker _worker;
        private readonly TransitionIndex _transitionIndex;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private AbstractTransition _transition;

        public WorkerTransitionController(IWorker worker, IStageHolder stageHolder, TransitionIndex transitionIndex)
        {
            _worker = worker;
            _transitionIndex = transitionIndex;
        }

        public void Attach(IStateMachineTransitionHolder transitions)
        {
            _transition = (AbstractTransition)transitions.GetTransition(_transitionIndex);
            Renew();
            _transition.Finished += Renew;
            _transition.Interrupted += Renew;
        }

        private void Renew()
        {
            _transition.Action = new LazyTaskAction(_worker.DoWorkAsync, _cancellation.Token);
        }

        public void Dispose()
        {
            if (_transition != null)
            {
                _transition.Finished -= Renew;
                _transition.Interrupted -= Renew;
            }

            _cancellation.Cancel();
            _cancellation.Dispose();
        }
    }
}
