using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Hands the slot's start response to the machine (ProcessStartGameResponse) when the game starts, and asks the
    /// server for the game's state again where a machine needs it (DoStartGameRequestAsync), e.g. once its free spins
    /// ended (OnEndFreeSpins).
    /// </summary>
    public class StartGameRequestorComponent : EnvironmentComponent
    {
        public override void ProcessEnvironment()
        {
            var response = MachineEnvironment.ResponseWrapper.REStartGameResponse;
            if (response != null)
            {
                ProcessStartGameResponse(response);
            }
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.EndOfFreeSpins.ParamedEntered += OnEndFreeSpins;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.EndOfFreeSpins.ParamedEntered -= OnEndFreeSpins;
            }
            base.Unsubscribe();
        }

        protected virtual void OnEndFreeSpins(SpinResponse current, SpinResponse previous)
        {
        }

        /// <summary>The slot keeps the start response as the one it shows until the next spin.</summary>
        protected virtual void ProcessStartGameResponse(StartGameResponse response)
        {
            MachineEnvironment.ResponseWrapper.SetREStartGameResponse(response);
        }

        /// <summary>The game's state, asked of the server again while the request fails, and handed on as at the start.</summary>
        protected async Task<StartGameResponse> DoStartGameRequestAsync()
        {
            var state = await MachineEnvironment.RequestFacade.CallAndRepeatWhileFails(
                () => MachineEnvironment.GameService.StateAsync(MachineEnvironment.GameInfo.gameSubTypeId));
            if (state == null)
            {
                return null;
            }
            var response = MachineEnvironment.ResponseConverter.Convert<Slots.Common.API.Model.Machine.StartGameResponse, StartGameResponse>(state);
            ProcessStartGameResponse(response);
            return response;
        }
    }
}
