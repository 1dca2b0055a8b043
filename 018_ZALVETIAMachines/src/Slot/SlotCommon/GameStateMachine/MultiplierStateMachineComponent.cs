/*
 * Sends a spin request with the current bet multiplier attached, clears the cheat afterwards, and
 * returns the facade's spin response unchanged.
 */
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine
{
    internal class MultiplierStateMachineComponent : NewGameStateMachineComponent
    {        
        public override async Task<SpinResponse> DoRequest()
        {
            var response = await MachineEnvironment.SpinFacade.SpinAsync(_gameFeatureManager,
                _gameInfo.gameSubTypeId, _cheatArea, GetMultiplierData(), _cancellationTokenSource.Token);

            // The reset runs only after the await completes, so a cheat applies to one spin; if
            // SpinAsync throws, LastCheat keeps its value.
            _cheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None;

            return response;
        }

        /// <summary>
        /// The default copies the multiplier id and feature value from the feature manager;
        /// overrides can supply other data for the same request.
        /// </summary>
        protected virtual MultiplierData GetMultiplierData()
        {
            return new MultiplierData
            {
                betMultiplierId = _gameFeatureManager.BetMultiplierId,
                betMultiplierValue = _gameFeatureManager.FeatureValue
            };
        }
    }
}
