using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Controller;
using Slots.Common;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.BetEvents;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Component
{
    /// <summary>
    /// The machine's jackpot panel shown as the game starts, again each time its game state machine comes back to Idle, and
    /// as the bet changes (its amounts are multiples of the bet).
    /// </summary>
    public class JackpotPanelComponent : ListenerSlotComponent, IListener<BetChanged>
    {
        private readonly IJackpotPanelController _panel;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;

        public JackpotPanelComponent(IJackpotPanelController panel, IGameStateMachine<SpinResponse> gameStateMachine)
        {
            _panel = panel;
            _gameStateMachine = gameStateMachine;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _gameStateMachine.GetState<Evtero.Fsm.BaseState>("Idle").Entered += _panel.Update;
        }

        public override void Initialize()
        {
            base.Initialize();
            _panel.Update();
        }

        public void Handle(BetChanged message) => _panel.Update();

        public override void Unsubscribe()
        {
            _gameStateMachine.GetState<Evtero.Fsm.BaseState>("Idle").Entered -= _panel.Update;
            base.Unsubscribe();
        }
    }
}
