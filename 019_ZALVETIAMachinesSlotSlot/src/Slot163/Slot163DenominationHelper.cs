/*
 * Configures the shared denomination helper with the value 3 and reports the denomination feature
 * as active for every spin response.
 */
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot163
{
    internal class Slot163DenominationHelper : Common.Denomination.DenominationHelper
    {
        public Slot163DenominationHelper() : base(3)
        {
        }

        protected override bool IsDenominationFeatureActive(SpinResponse result)
            => true;
    }
}
