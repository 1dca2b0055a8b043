using Slots.Common.StagesBase;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine
{
    /// <summary>
    /// The worker transition controller under the name 409's and 451's modules give it for their recovery's and
    /// mini game's transitions: each run of the worker takes a token of its own, linked to the controller's, as
    /// the worker transition controller's runs do (a reading of the "token workaround" of its name).
    /// </summary>
    public class WorkerTransitionFixTokenWorkaroundController : WorkerTransitionController
    {
        public WorkerTransitionFixTokenWorkaroundController(IWorker worker, IStageHolder stageHolder, TransitionIndex transitionIndex)
            : base(worker, stageHolder, transitionIndex)
        {
        }
    }
}
