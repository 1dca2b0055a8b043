/*
 * Converts the start-game message with the base converter, then sets the scatter flag on its
 * nested spin response with the shared scatter condition, matching what the spin converter does.
 */
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212StartGameResponseProvider : StartGameResponseProvider
    {
        private readonly ICondition<SpinResponse> _scatterCondition;

        public Slot212StartGameResponseProvider(ICondition<SpinResponse> scatterCondition)
        {
            _scatterCondition = scatterCondition;
        }

        public override ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(Slots.Common.API.Model.Machine.StartGameResponse gameResponse)
        {
            var startGameResponse = base.ConvertObject(gameResponse);
            // The condition is tested against the nested spin response, not against the outer
            // start-game object.
            startGameResponse.SpinResponse.IsScatter = _scatterCondition.IsSatisfied(startGameResponse.SpinResponse);
            return startGameResponse;
        }
    }
}
