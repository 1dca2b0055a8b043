using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine
{
    /// <summary>
    /// The machine's generic game state machine (the one its modules make, a MAAS machine's) joined to the slot
    /// game, whose reels game plays the reels: started from the start's spin once the game has started, it is
    /// the slot game's spin requestor (a spin goes from its idle through its request, the machine's own, to its
    /// stop, and the stop's response is the reels game's), and the reels' stop hands it back to idle. A spin the
    /// machine asks for itself (a re-spin) was stopped by its workers on its way into the stop, so it goes on at once.
    /// </summary>
    public class GenericGameStateMachineComponent : SlotComponent, ISpinRequestor<SpinResponse>
    {
        private readonly IGameStateMachine<SpinResponse> _stateMachine;
        private ReelsEngine.BaseGame.BaseReelsGame _reelsGame;
        private TaskCompletionSource<SpinResponse> _answered;

        public GenericGameStateMachineComponent(IGameStateMachine<SpinResponse> stateMachine)
        {
            _stateMachine = stateMachine;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _reelsGame.OnSlotStop += OnSlotStop;
            _stateMachine.GetStop().Entered += OnStop;
        }

        public override void Unsubscribe()
        {
            _reelsGame.OnSlotStop -= OnSlotStop;
            _stateMachine.GetStop().Entered -= OnStop;
            base.Unsubscribe();
        }

        /// <summary>The start's spin (the core's response, as the machines' converters make it).</summary>
        public override void Initialize()
        {
            base.Initialize();
            _stateMachine.DoStart((SpinResponse)MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse);
        }

        public Task<SpinResponse> DoRequest()
        {
            var answered = _answered = new TaskCompletionSource<SpinResponse>();
            _stateMachine.DoSpin();
            return answered.Task;
        }

        /// <summary>
        /// The reels game's spin is answered on the stop (entered again after the player's stop, while its reels
        /// still stop); a spin the machine asked for itself goes on from it at once.
        /// </summary>
        private void OnStop()
        {
            if (_answered != null)
            {
                _answered.TrySetResult(_stateMachine.GetStop().CurrentResponse);
            }
            else
            {
                _stateMachine.Resume();
            }
        }

        private void OnSlotStop()
        {
            _answered = null;
            _stateMachine.Resume();
        }
    }
}
