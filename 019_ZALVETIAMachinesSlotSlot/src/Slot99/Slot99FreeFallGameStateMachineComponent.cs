/*
 * Sends the free-fall spin through the spin facade. When a response carries free spins, its view
 * reels go through Slot99Builder.ChangeIcons in the response callback, and the cheat is then
 * cleared.
 */
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Network.ApiRequests;

namespace ZALVETIA.Machines.Slot.Slot.Slot99
{
    internal class Slot99FreeFallGameStateMachineComponent : Slot57.FreeFallGameStateMachineComponent
    {
        public override async Task<SpinResponse> DoRequest()
        {
            var spinResponse = await MachineEnvironment.SpinFacade.SpinAsync(_gameFeatureManager, _gameInfo.gameSubTypeId,
                _cheatArea, null, _cancellationTokenSource.Token, response =>
            {
                if (response.spinResult.freeSpins > 0)
                {
                    Factory.Components.Slot99Builder.ChangeIcons(response.spinResult.viewReels);
                }
            });
            // The cheat is reset after every request, so a chosen cheat applies to one spin only.
            _cheatArea.LastCheat = ApiRequest.Cheat.None;
            return spinResponse;
        }
    }
}
