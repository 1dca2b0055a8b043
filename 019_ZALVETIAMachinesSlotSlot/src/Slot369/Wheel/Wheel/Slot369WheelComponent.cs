using System.Threading;
using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.Wheel
{
    /// <summary>
    /// Plays the wheel's game as the machine's state machine enters its bonus (a spin's answer whose next route is the
    /// wheel's), or its bonus's recovery (a start that tells the wheel left open), then goes on from it with the wheel's
    /// answer (its feature's free spins, or back to idle).
    /// </summary>
    public class Slot369WheelComponent : SlotComponent
    {
        private readonly Slot369WheelGameProcessor _processor;
        private readonly IGameStateMachine<SpinResponse> _stateMachine;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public Slot369WheelComponent(Slot369WheelGameProcessor processor, IGameStateMachine<SpinResponse> stateMachine)
        {
            _processor = processor;
            _stateMachine = stateMachine;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _stateMachine.GetState<BaseState>("Bonus").Entered += OnBonus;
            _stateMachine.GetState<BaseState>("BonusRecovery").Entered += OnBonus;
        }

        public override void Unsubscribe()
        {
            _stateMachine.GetState<BaseState>("Bonus").Entered -= OnBonus;
            _stateMachine.GetState<BaseState>("BonusRecovery").Entered -= OnBonus;
            base.Unsubscribe();
        }

        private async void OnBonus()
        {
            await _processor.PlayAsync(_cancellation.Token);
            if (!_cancellation.IsCancellationRequested)
            {
                _stateMachine.Resume();
            }
        }

        public override void Deinitialize()
        {
            _cancellation.Cancel();
            base.Deinitialize();
        }
    }
}
