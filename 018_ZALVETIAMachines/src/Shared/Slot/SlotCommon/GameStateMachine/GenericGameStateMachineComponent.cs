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
    /// stop, and the stop's response is the reels game's), and the reels' stop hands it back to idle.
    /// </summary>
    public class GenericGameStateMachineComponent : SlotComponent, ISpinRequestor<SpinResponse>
    {
        private readonly IGameStateMachine<SpinResponse> _stateMachine;
        private ReelsEngine.BaseGame.BaseReelsGame _reelsGame;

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
            _reelsGame.OnSlotStop += _stateMachine.Resume;
        }

        public override void Unsubscribe()
        {
            _reelsGame.OnSlotStop -= _stateMachine.Resume;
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
            var stop = _stateMachine.GetStop();
            var answered = new TaskCompletionSource<SpinResponse>();
            void OnStop(SpinResponse current, SpinResponse previous)
            {
                stop.ParamedEntered -= OnStop;
                answered.TrySetResult(current);
            }

            stop.ParamedEntered += OnStop;
            _stateMachine.DoSpin();
            return answered.Task;
        }
    }
}
