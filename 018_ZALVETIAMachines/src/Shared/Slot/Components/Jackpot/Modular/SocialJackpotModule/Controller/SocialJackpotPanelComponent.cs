using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Slots.Common;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.BetEvents;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller
{
    /// <summary>
    /// The machine's social jackpots' items show their amounts as the game starts, each time its game state machine comes back
    /// to Idle, and as the bet changes (their amounts are multiples of the bet).
    /// </summary>
    public class SocialJackpotPanelComponent : ListenerSlotComponent, IListener<BetChanged>
    {
        private readonly IEnumerable<SocialJackpotItemController> _items;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;

        public SocialJackpotPanelComponent(IEnumerable<SocialJackpotItemController> items, IGameStateMachine<SpinResponse> gameStateMachine)
        {
            _items = items;
            _gameStateMachine = gameStateMachine;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _gameStateMachine.GetState<Evtero.Fsm.BaseState>("Idle").Entered += Show;
        }

        public override void Initialize()
        {
            base.Initialize();
            Show();
        }

        public void Handle(BetChanged message) => Show();

        public override void Unsubscribe()
        {
            _gameStateMachine.GetState<Evtero.Fsm.BaseState>("Idle").Entered -= Show;
            base.Unsubscribe();
        }

        private void Show()
        {
            foreach (var item in _items)
            {
                item.Refresh();
            }
        }
    }
}
