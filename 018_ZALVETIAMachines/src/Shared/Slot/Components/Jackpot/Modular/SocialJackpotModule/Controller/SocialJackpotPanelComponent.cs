using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller
{
    /// <summary>The machine's social jackpots' items show their pools as the game starts and each time its game state machine comes back to Idle.</summary>
    public class SocialJackpotPanelComponent : SlotComponent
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
