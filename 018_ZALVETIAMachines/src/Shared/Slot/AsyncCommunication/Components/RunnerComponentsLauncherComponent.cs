using System.Collections.Generic;
using System.Threading.Tasks;
using ReelsEngine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components
{
    /// <summary>
    /// Runs the runner components the machine's module registers (IRunnerComponent) one after another each time its
    /// generic game state machine comes back to Idle, as the slot game runs its own at the older state machine's stop.
    /// </summary>
    public class RunnerComponentsLauncherComponent : SlotComponent
    {
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;
        private readonly IEnumerable<IRunnerComponent> _runners;

        public RunnerComponentsLauncherComponent(IGameStateMachine<SpinResponse> gameStateMachine, IEnumerable<IRunnerComponent> runners)
        {
            _gameStateMachine = gameStateMachine;
            _runners = runners;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _gameStateMachine.GetState<Evtero.Fsm.BaseState>("Idle").Entered += OnIdle;
        }

        public override void Unsubscribe()
        {
            _gameStateMachine.GetState<Evtero.Fsm.BaseState>("Idle").Entered -= OnIdle;
            base.Unsubscribe();
        }

        private async void OnIdle()
        {
            foreach (var runner in _runners)
            {
                var awaiter = new Awaiter<bool>();
                awaiter.AddRef();
                runner.Run(awaiter);
                awaiter.Release();
                await awaiter;
            }
        }
    }
}
