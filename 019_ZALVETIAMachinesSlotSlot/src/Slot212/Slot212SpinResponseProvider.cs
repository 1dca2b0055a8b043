/*
 * Converts a spin message with the base converter, then sets IsScatter on the result by testing
 * the scatter condition against that converted response.
 */
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212SpinResponseProvider : SpinResponseProvider
    {
        private readonly ICondition<SpinResponse> _scatterCondition;

        public Slot212SpinResponseProvider(ICondition<SpinResponse> scatterCondition)
        {
            _scatterCondition = scatterCondition;
        }

        public override SpinResponse ConvertObject(SpinGameResponse obj)
        {
            var response = base.ConvertObject(obj);
            // The condition is given the fully converted response, so it has to run after the base
            // conversion.
            response.IsScatter = _scatterCondition.IsSatisfied(response);
            return response;
        }
    }
}
