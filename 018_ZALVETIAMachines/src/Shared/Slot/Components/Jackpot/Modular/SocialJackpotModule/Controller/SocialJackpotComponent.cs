using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller
{
    /// <summary>
    /// A social jackpot of the machine by its info's name: its item (the one the machine's jackpot module registers
    /// under that name) leaves its anticipation as the game starts and each time its game state machine comes back to
    /// Idle. A name the machine registers no item under plays nothing.
    /// </summary>
    public class SocialJackpotComponent : SlotComponent
    {
        private readonly SocialJackpotItemController _item;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;

        public SocialJackpotComponent(string jackpotInfoName, ILifetimeScope scope, IGameStateMachine<SpinResponse> gameStateMachine)
        {
            _item = scope.ResolveOptionalNamed<SocialJackpotItemController>(jackpotInfoName);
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

        private void Show() => _item?.Disable();
    }
}
