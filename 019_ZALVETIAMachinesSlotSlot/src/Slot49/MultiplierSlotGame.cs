/*
 * Spin requests for this game carry the bet multiplier id and value from the feature manager,
 * along with the game subtype and the cheat area.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using Slots.Common.Network.ApiRequests;

namespace ZALVETIA.Machines.Slot.Slot.Slot49
{
    public class MultiplierSlotGame<T> : GraphicsSlotGame<T> where T : BaseReelsGame
    {
        public MultiplierSlotGame(GraphicsSlotGameParams slotGameParams) : base(slotGameParams)
        {
        }

        protected override async Task<SpinResponse> DoSpinRequestAsync()
        {
            // Built fresh for each spin, so it reflects the multiplier chosen at spin time.
            var multiplierData = new MultiplierData
            {
                betMultiplierId = GameFeatureManager.BetMultiplierId,
                betMultiplierValue = GameFeatureManager.FeatureValue
            };
            var result = await SpinFacade.SpinAsync(GameFeatureManager, _gameInfo.gameSubTypeId, _gameEnviroment.CheatArea,
                multiplierData, CancellationTokenSource.Token);
            // Clearing the cheat after the request returns means a chosen cheat goes out with one
            // spin only.
            _gameEnviroment.CheatArea.LastCheat = ApiRequest.Cheat.None;
            return result;
        }
    }
}
