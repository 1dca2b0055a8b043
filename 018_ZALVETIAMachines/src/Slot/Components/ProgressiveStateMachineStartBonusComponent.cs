using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// Starts the bonus on the game state machine (the bonus GetBonusId names, the spin's room by default) for the
    /// machines whose progressives the bonus plays out: once it ended, the state machine's response takes the
    /// progressives of the game's state after it (GetStartGameResponse) before the slot goes on.
    /// </summary>
    public class ProgressiveStateMachineStartBonusComponent : StateMachineStartBonusComponent
    {
        public ProgressiveStateMachineStartBonusComponent(bool isClearScreen = true) : base(isClearScreen)
        {
        }

        protected override async void OnBonus()
        {
            await StartBonusAsync(false, GetBonusId());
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
