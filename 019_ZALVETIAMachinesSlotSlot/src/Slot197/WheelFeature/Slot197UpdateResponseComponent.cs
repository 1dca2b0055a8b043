/*
 * Runner component that, after a spin with a won free-spins wheel prize, re-reads the game state
 * and broadcasts the refreshed response as a ResponseUpdated event. It holds a reference on the
 * runner awaiter for the length of the request, so the runner waits for it. Only the server's
 * feature list is copied into the current response.
 */
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    internal class Slot197UpdateResponseComponent : SlotComponent, IRunnerComponent
    {
        private readonly IStateRequestHelper _requestHelper;

        public Slot197UpdateResponseComponent(IStateRequestHelper requestHelper)
        {
            _requestHelper = requestHelper;
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            if (IsFreeSpinsWin())
            {
                awaiter.AddRef();
                SpinResponse response = await GetStateAsync();
                awaiter.Release();

                MachineEnvironment.EventAggregator.SendMessage(new Slot197Events.ResponseUpdated(response));
            }
        }

        private async Task<SpinResponse> GetStateAsync()
        {
            SpinResponse response = await _requestHelper.GetStateAsync();
            // Falls back to the start-game response when no spin response is current; if the
            // server returned no features, that response is returned unchanged.
            SpinResponse current = CurrentResponse ?? MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse;

            if (response?.Features != null)
            {
                current.Features = response.Features.ToList();
            }

            return current;
        }

        private bool IsFreeSpinsWin()
        {
            return (CurrentResponse ?? MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse).GetWheelFeature()
                .Any(x => x.Won && x.Type == PrizeType.FreeSpins);
        }
    }
}
