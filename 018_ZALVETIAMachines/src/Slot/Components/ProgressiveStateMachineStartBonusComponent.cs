using System.Threading.Tasks;
using ReelsEngine;
using Slots.Common;
using ZALVETIA.Machines.Slot.Events;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// Starts the bonus on the game state machine (the bonus GetBonusId names, the spin's room by default) for the
    /// machines whose progressives the bonus plays out: once it ended, the state machine's response takes the
    /// progressives of the game's state after it (GetStartGameResponse) before the slot goes on. A bonus the machine
    /// started itself before its state machine entered its bonus (200's board: its OnBonus, then the answer's bonus flag)
    /// is not started again: the bonus state waits for its end.
    /// </summary>
    public class ProgressiveStateMachineStartBonusComponent : StateMachineStartBonusComponent, IListener<SlotEvents.OnBonus>
    {
        private Awaiter<bool> _started;

        public ProgressiveStateMachineStartBonusComponent(bool isClearScreen = true) : base(isClearScreen)
        {
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        public void Handle(SlotEvents.OnBonus message)
        {
            if (!GameStateMachine.ActiveStateIs(GameStateMachine.Bonus.Id) && !GameStateMachine.ActiveStateIs(GameStateMachine.BonusRecovery.Id))
            {
                _started = message.Awaiter;
            }
        }

        protected override async void OnBonus()
        {
            var started = _started;
            _started = null;
            if (started == null)
            {
                await StartBonusAsync(false, GetBonusId());
                return;
            }
            await started;
            ResumeSlot(started.Result);
        }

        /// <summary>The bonus to start; -1 starts the room the spin chose.</summary>
        protected virtual int GetBonusId()
        {
            return -1;
        }

        protected override async void ResumeSlot(bool isResume)
        {
            var startGame = await GetStartGameResponse();
            var progressives = startGame?.SpinResponse?.ProgressiveStates;
            if (progressives != null && CurrentResponse != null)
            {
                CurrentResponse.ProgressiveStates = progressives;
            }
            base.ResumeSlot(isResume);
        }

        /// <summary>The game's state after the bonus, asked of the server again while the request fails.</summary>
        protected virtual async Task<StartGameResponse> GetStartGameResponse()
        {
            var state = await MachineEnvironment.RequestFacade.CallAndRepeatWhileFails(
                () => MachineEnvironment.GameService.StateAsync(MachineEnvironment.GameInfo.gameSubTypeId));
            return state == null
                ? null
                : MachineEnvironment.ResponseConverter.Convert<Slots.Common.API.Model.Machine.StartGameResponse, StartGameResponse>(state);
        }
    }
}
